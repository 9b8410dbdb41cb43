// Stand-in for XLabs.Platform's media picker on Android: photos from the stand-in phone's camera
// and gallery, handed over by the user's side (Emulator.PickPicture).
using System;
using System.IO;
using System.Threading.Tasks;
using Android;

namespace XLabs.Platform.Services.Media
{
	public enum CameraDevice
	{
		Rear,
		Front
	}

	public class CameraMediaStorageOptions
	{
		public CameraDevice DefaultCamera { get; set; }
		/// <summary>Keeps the photo in the device's pictures folder, under Directory and Name.</summary>
		public bool SaveMediaOnCapture { get; set; }
		public string Directory { get; set; }
		public string Name { get; set; }
	}

	public class MediaFile
	{
		public MediaFile(string path)
		{
			Path = path;
		}

		public string Path { get; }
	}

	/// <summary>A cancelled pick cancels the task (TaskCanceledException).</summary>
	public class MediaPicker
	{
		public Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options)
		{
			return Pick("Camera", picked => new MediaFile(Store(picked, options)));
		}

		public Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options)
		{
			return Pick("Gallery", picked => new MediaFile(picked));
		}

		static Task<MediaFile> Pick(string source, Func<string, MediaFile> onPicked)
		{
			var result = new TaskCompletionSource<MediaFile>();
			Emulator.PickPicture(source, path =>
			{
				if (path == null)
				{
					result.TrySetCanceled();
					return;
				}
				try
				{
					if (!File.Exists(path))
						throw new FileNotFoundException("No picture at " + path, path);
					result.TrySetResult(onPicked(Path.GetFullPath(path)));
				}
				catch (Exception e)
				{
					result.TrySetException(e);
				}
			});
			return result.Task;
		}

		/// <summary>The camera's photo: with SaveMediaOnCapture in Pictures/Directory/Name(.jpg),
		/// otherwise in the app's cache; a name already taken gets a number.</summary>
		static string Store(string picked, CameraMediaStorageOptions options)
		{
			var name = string.IsNullOrEmpty(options?.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") : options.Name;
			if (!Path.HasExtension(name))
				name += ".jpg";
			var folder = options != null && options.SaveMediaOnCapture
				? Path.Combine(Emulator.DataDir, "Pictures", options.Directory ?? "")
				: Path.Combine(Emulator.DataDir, "cache", "Camera");
			System.IO.Directory.CreateDirectory(folder);
			var target = Path.Combine(folder, name);
			for (int i = 1; File.Exists(target); i++)
				target = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
			File.Copy(picked, target);
			return target;
		}
	}
}
