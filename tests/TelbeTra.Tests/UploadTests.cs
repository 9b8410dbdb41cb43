using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android;
using TelbeTra.Model;
using TelbeTra.WebService;
using Xunit;

namespace TelbeTra.Tests
{
    public class UploadTests
    {
        const string Note = "/General/Note";

        /// <summary>
        /// Turns the callback-based response into a status code: OK on success, otherwise the
        /// failure's StatusCode. It blocks on Task.Result with no timeout.
        /// </summary>
        static HttpStatusCode Status<T>(RestServiceResponse<T> call)
        {
            var status = new TaskCompletionSource<HttpStatusCode>();
            call.Success(_ => status.TrySetResult(HttpStatusCode.OK)).Fail(f => status.TrySetResult(f.StatusCode));
            return status.Task.Result;
        }

        /// <summary>
        /// Uploads count as done when every event row and every position row has a PostedTime;
        /// empty tables count as done.
        /// </summary>
        static void WaitForUploads() =>
            Phone.WaitFor(() => Phone.Rows<EventModel>().All(e => e.PostedTime != null) && Phone.Rows<PositionModel>().All(p => p.PostedTime != null), "the uploads");

        [Fact]
        public void EventsPhotosAndPositionsReachTheServerOnTheTimer()
        {
            if (!Phone.Start())
            {
                // The server's output must show a POST of the fuel event that stored the value
                // 137.
                Assert.Contains(Phone.Printed, l => l.StartsWith("POST Event") && l.Contains("'/General/Fuel Added'") && l.Contains("value '137' stored"));
                return;
            }
            Trip.Start(uploadSeconds: 1);
            Trip.AddEvent("Fuel Added", "137");
            Trip.Photo("Take Photo", "Camera");
            // The photo is written to the database after the tap, so the test waits for its row
            // before waiting for the uploads.
            Phone.WaitFor(() => Phone.Rows<EventModel>().Length == 4, "the photo");
            WaitForUploads();
            var rows = Phone.Rows<EventModel>();
            // Non-media events are given numeric server keys above 0; the photo row is given a
            // Guid, the id type used for pictures.
            Assert.All(rows.Where(e => !e.IsMedia), e => Assert.True(long.Parse(e.ServerEventId) > 0));
            Assert.True(Guid.TryParse(rows.Single(e => e.IsMedia).ServerEventId, out _));
            Phone.WaitFor(() => Trip.List.All(e => e.UploadedTime != null), "the list showing the uploads");
            Phone.WaitFor(() => Trip.Main.LocationStatus == "3 positions logged, 0 pending upload.", "the status line");
        }

        [Fact]
        public void AnEventEditedAfterItsUploadUpdatesTheSameServerEvent()
        {
            if (!Phone.Start())
            {
                // The edit must reach the server as a PUT (update), not as a second POST.
                Assert.Contains(Phone.Printed, l => l.StartsWith("PUT Event") && l.Contains("value '238' updated"));
                return;
            }
            Trip.Start(uploadSeconds: 1, fixes: 4);
            Trip.AddEvent("Fuel Added", "237");
            WaitForUploads();
            // The key is read before the edit. The asserts below require the same key afterwards
            // and a single local row for the type.
            var key = Trip.Row("/General/Fuel Added").ServerEventId;
            Phone.Tap("Fuel Added");
            Phone.Answer("Modify Event", "Edit Event");
            Phone.WaitForPage("New Event");
            Phone.Do(() => Xamarin.Forms.Platform.Android.Touchscreen.Type("Describe the event", "238"));
            Phone.Tap("Modify Event");
            Phone.WaitFor(() => Trip.Row("/General/Fuel Added").PostedTime != null, "the update");
            Assert.Equal(new[] { key, "238" }, new[] { Trip.Row("/General/Fuel Added").ServerEventId, Trip.Row("/General/Fuel Added").Value });
            Assert.Single(Phone.Rows<EventModel>(), e => e.ResourceId == "/General/Fuel Added");
        }

        [Fact]
        public void DeletedEventsLeaveThePhoneAndTheServerOnceOnline()
        {
            if (!Phone.Start())
                return;
            Trip.Start(uploadSeconds: 1, fixes: 4);
            Trip.AddEvent("Note", "uploaded");
            var photo = Trip.Photo("Choose From Gallery", "Gallery");
            Phone.WaitFor(() => Phone.Rows<EventModel>().Length == 4, "the photo");
            WaitForUploads();
            var key = long.Parse(Trip.Row(Note).ServerEventId);
            var picture = Guid.Parse(Trip.Row(Constants.ImageEventId).ServerEventId);
            // While offline, deletions cannot reach the server, so deleted rows stay in the
            // database with a DeletedTime.
            Emulator.IsNetworkConnected = false;
            Trip.AddEvent("Other Event", "never uploaded");
            foreach (var row in new[] { "Note", Trip.Row(Constants.ImageEventId).MediaPath, "Other Event" })
            {
                Trip.Sheet(row);
                Phone.Answer("Modify Event", "Delete Event");
                Phone.Answer("Confirm Deletion?", "Yes");
            }
            // Three rows are marked deleted, and the visible list drops to the two entries that
            // are left.
            Phone.WaitFor(() => Phone.Rows<EventModel>().Count(e => e.DeletedTime != null) == 3 && Trip.List.Length == 2, "the deletions");
            // The sleep covers more than two one-second upload ticks. Five rows remaining shows
            // that nothing was removed while offline.
            Thread.Sleep(2500);
            Assert.Equal(5, Phone.Rows<EventModel>().Length);
            Emulator.IsNetworkConnected = true;
            // Once online, the deleted rows are removed from the phone, leaving two.
            Phone.WaitFor(() => Phone.Rows<EventModel>().Length == 2, "the rows removed");
            // An update of a deleted event is refused; then the picture deleted with it is gone too.
            Phone.WaitFor(() => Status(Api.Call<Event>().Update(new EventRequestModel
            {
                EventKey = key, EventTypeId = Note, Latitude = "52", Longitude = "4", Timestamp = "2024-01-01T00:00:00Z"
            })) == HttpStatusCode.NotFound, "the server's event deleted");
            // A second delete of the picture is expected to return NotFound, which shows it was
            // deleted along with its event.
            Assert.Equal(HttpStatusCode.NotFound, Status(Api.Call<Picture>().Delete(picture)));
        }

        [Fact]
        public void AnEventRefusedFiveTimesIsDropped()
        {
            if (!Phone.Start())
                return;
            Trip.Start(uploadSeconds: 1, fixes: 0);
            // Latitude 95 is outside the valid range, so each upload of this event is expected to
            // be refused.
            Phone.Do(() => Trip.Main.AddEvent(Note, new GeoLocation { Latitude = 95, Longitude = 4 }, "refused"));
            // After four failures the row is still shown in the list; the fifth failure drops it
            // from the database and from the list.
            Phone.WaitFor(() => Trip.Row(Note)?.FailCount == 4, "four failures");
            Assert.Contains("refused", Trip.List.Select(e => e.EventDetails));
            Phone.WaitFor(() => Trip.Row(Note) == null, "the event dropped");
            Assert.DoesNotContain("refused", Trip.List.Select(e => e.EventDetails));
        }

        [Fact]
        public void PositionsWaitForTheNetworkAndFailedEntriesAreCounted()
        {
            if (!Phone.Start())
                return;
            Phone.WaitForPage("Login");
            // The upload frequency is set straight in the system row before logging in.
            Phone.Do(() => DbUtil.GetDb().Execute("update System set UploadFrequency = 1"));
            Phone.LogIn();
            Emulator.IsNetworkConnected = false;
            Func<double, PositionModel> at = lat => new PositionModel { Latitude = lat, Longitude = 4, CreatedTime = DateTime.Now };
            // Latitude 95 is invalid, so one entry out of three is expected to fail.
            Phone.Do(() => DbUtil.GetDb().InsertAll(new[] { at(52), at(95), at(52.001) }));
            // While offline, no position may be posted, even after two upload ticks.
            Thread.Sleep(2500);
            Assert.All(Phone.Rows<PositionModel>(), p => Assert.Null(p.PostedTime));
            Emulator.IsNetworkConnected = true;
            WaitForUploads();
            // FailPositions counts the entry the server could not read; the batch itself is still
            // posted.
            Phone.WaitFor(() => Phone.Rows<SystemModel>().Single().FailPositions == 1, "the failed entry counted");
            // A batch whose every entry fails stays unposted and is sent again.
            Phone.Do(() => DbUtil.GetDb().InsertAll(new[] { at(95), at(96) }));
            // Both entries in this batch fail, so each send adds 2. Reaching at least 5 (1 + 2 +
            // 2) proves the batch was sent at least twice, and both rows stay unposted.
            Phone.WaitFor(() => Phone.Rows<SystemModel>().Single().FailPositions >= 5, "the failures counted twice");
            Assert.Equal(2, Phone.Rows<PositionModel>().Count(p => p.PostedTime == null));
        }
    }
}
