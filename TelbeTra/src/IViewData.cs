namespace TelbeTra
{
	/// <summary>
	/// A single method that lets a view receive data typed only as object.
	/// </summary>
	public interface IViewData
	{
		void SetData (object data);
	}
}
