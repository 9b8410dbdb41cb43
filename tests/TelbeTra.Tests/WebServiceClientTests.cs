/*
 * Integration tests of the Api client against the LogbookServer fixture that the server collection
 * shares. The constructor points ApiHost at that server before each test. Because the activation
 * key is static, the tests set it through LogInAsDemo or SetActivationKey. Success and Failure
 * route through Outcome, which attaches both callbacks, waits up to ten seconds and turns the
 * result into a tuple. Server-side effects are checked with WaitForLine against the server's
 * printed lines.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TelbeTra.WebService;
using Xunit;

namespace TelbeTra.Tests
{
    /// <summary>
    /// The client's calls through Api and its services against the stand-in logbook service. Api
    /// keeps its key in a static, so these stay in one collection and never run in parallel.
    /// </summary>
    [Collection("server")]
    public class WebServiceClientTests
    {
        const string DemoEmail = "demo@logbook.example";
        const string DemoPassword = "demo1234";
        const string DeviceId = "test-device";

        /// <summary>
        /// The xunit collection fixture provides this, and every test in the collection shares it.
        /// </summary>
        readonly LogbookServer server;

        public WebServiceClientTests(LogbookServer server)
        {
            this.server = server;
            // ApiHost is set again for each test, because the connection test points it at a
            // different listener.
            Environment.SetEnvironmentVariable("ApiHost", server.BaseUrl);
        }

        [Fact]
        public void RegisterThenLogInWithTheSameAccount()
        {
            // A fresh email each run keeps this test from hitting "already registered" from
            // earlier runs.
            var email = $"skipper-{Guid.NewGuid():N}@logbook.example";

            var registered = Success(Api.Register("Anna", "Jansen", email, "secret99", DeviceId));
            var loggedIn = Success(Api.Login(email, "secret99", DeviceId));

            Assert.False(string.IsNullOrEmpty(registered.ActivationKey));
            Assert.False(string.IsNullOrEmpty(loggedIn.ActivationKey));
            // Each login is expected to issue a new key, different from the one given at
            // registration.
            Assert.NotEqual(registered.ActivationKey, loggedIn.ActivationKey);
            Assert.NotNull(server.WaitForLine("POST Register " + email, "(Anna Jansen, device " + DeviceId + ") registered"));

            // The new key works; a new account has no yacht yet.
            Api.SetActivationKey(loggedIn.ActivationKey);
            Assert.Null(Success(Api.Call<YachtProperties>().Get()).YachtName);

            // Registering the same email again must fail with the server's validation message.
            Assert.Equal("Email is already registered : Email", Failure(Api.Register("Anna", "Jansen", email, "other", DeviceId)));
        }

        [Fact]
        public void WrongPasswordOrEmailFails()
        {
            Assert.Equal("Wrong e-mail address or password", Failure(Api.Login(DemoEmail, "not-the-password", DeviceId)));
            Assert.Equal("Wrong e-mail address or password", Failure(Api.Login("nobody@logbook.example", DemoPassword, DeviceId)));
        }

        [Fact]
        public void AConnectionClosedWithoutAnAnswerFailsWithTheTransportsError()
        {
            // Port 0 lets the operating system choose a free port. The listener accepts one
            // connection, waits 200 ms and closes it without replying, so the client is left with
            // only a transport error.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            listener.AcceptSocketAsync().ContinueWith(t => { Thread.Sleep(200); t.Result.Close(); });
            Environment.SetEnvironmentVariable("ApiHost", $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/api/");

            Assert.False(string.IsNullOrEmpty(Failure(Api.Login(DemoEmail, DemoPassword, DeviceId))));
            // Stopping the listener frees the port; the next test's constructor resets ApiHost.
            listener.Stop();
        }

        [Fact]
        public void CallWithoutKeyThrows()
        {
            // With no key set, Call throws right away, before any request is sent.
            Api.ActivationKey = null;

            Assert.Throws<InvalidOperationException>(() => Api.Call<EventType>());
        }

        [Fact]
        public void EventIsPostedUpdatedAndDeleted()
        {
            LogInAsDemo();
            var evt = new EventRequestModel
            {
                EventTypeId = "/General/Note",
                Latitude = "52.1",
                Longitude = "4.3",
                Timestamp = new DateTime(2024, 6, 1, 10, 30, 0).ToDateTimeOffsetFormat(),
                Value = "hello"
            };

            var posted = Success(Api.Call<Event>().Post(evt));
            Assert.True(posted.EventKey > 0);
            Assert.Equal("hello", posted.Value);
            // The server's line carries the event key, type, position, timestamp and stored value,
            // so this confirms what the server saved.
            Assert.NotNull(server.WaitForLine($"POST Event {posted.EventKey} '/General/Note' 52.1,4.3 at 2024-06-01T10:30:00", "value 'hello' stored"));

            evt.EventKey = posted.EventKey;
            evt.Value = "hello again";
            var updated = Success(Api.Call<Event>().Update(evt));
            Assert.Equal(posted.EventKey, updated.EventKey);
            Assert.Equal("hello again", updated.Value);

            Assert.True(Success(Api.Call<Event>().Delete(new EventRequestModel { EventKey = posted.EventKey })));
            // Deleting the same key a second time must fail with the server's "no event" message.
            Assert.Equal($"No event with key {posted.EventKey} : EventKey", Failure(Api.Call<Event>().Delete(new EventRequestModel { EventKey = posted.EventKey })));
        }

        [Fact]
        public void EventTypesComeWithoutM2MUnlessAskedFor()
        {
            LogInAsDemo();

            // With includeM2M false, no type in the M2M category may be returned.
            var types = Success(Api.Call<EventType>().Get(new EventTypeGetRequestModel { includeM2M = false }));

            Assert.DoesNotContain(types, t => t.EventCategory == EventCategoryType.M2M);
            Assert.All(types, t => Assert.NotNull(t.Folders));
            Assert.All(types, t => Assert.NotNull(t.Choices));
            var ids = types.Select(t => t.EventTypeId).ToArray();
            var systemIds = new[] { "/General/Log On", "/General/Log Off", "/General/Start Log Segment",
                "/General/Stop Log Segment", "/General/Engine Started", "/General/Engine Stopped", "/General/Other Event" };
            // Every system event type id must be among the returned ids.
            Assert.Superset(systemIds.ToHashSet(), ids.ToHashSet());
            var wind = types.Single(t => t.EventTypeId == "/Environmental/Wind Direction");
            Assert.Equal(EventValueType.Choice, wind.EventValueType);
            Assert.Equal(new[] { "N", "NE", "E", "SE", "S", "SW", "W", "NW" }, wind.Choices);
            Assert.Equal("Environmental", wind.Folders.Single());
            Assert.Equal("kn", types.Single(t => t.EventTypeId == "/Environmental/Wind Speed").UnitSymbol);

            var all = Success(Api.Call<EventType>().Get(new EventTypeGetRequestModel { includeM2M = true }));
            Assert.Contains(all, t => t.EventCategory == EventCategoryType.M2M);
        }

        [Fact]
        public void PictureIsPostedAndDeleted()
        {
            LogInAsDemo();
            var place = new PictureRequestModel { Latitude = "52.2", Longitude = "4.4", Timestamp = DateTime.Now.ToDateTimeOffsetFormat() };

            // Seven bytes are posted; the server's line reports that length and a jpeg content
            // type.
            var posted = Success(Api.Call<Picture>().Post(place, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 }));

            Assert.NotEqual(Guid.Empty, posted.PictureId);
            Assert.NotNull(server.WaitForLine($"POST Picture {posted.PictureId} 7 bytes (image/jpeg) 52.2,4.4"));
            Assert.True(Success(Api.Call<Picture>().Delete(posted.PictureId)));
        }

        [Fact]
        public void PositionsCountTheEntryThatCannotBeRead()
        {
            LogInAsDemo();
            var request = new PositionsRequestModel
            {
                Positions = new[] { "52.1,4.3", "52.x,4.3", "52.2,4.4" },
                Times = new[] { DateTime.Now, DateTime.Now, DateTime.UtcNow }
            };

            // "52.x" cannot be parsed, so exactly one entry fails. Local and UTC times are both
            // accepted.
            Assert.Equal(1, Success(Api.Call<Positions>().Post(request)).FailEntries);
        }

        [Fact]
        public void DemoAccountHasItsYacht()
        {
            LogInAsDemo();

            var yacht = Success(Api.Call<YachtProperties>().Get());

            Assert.Equal("Sea Breeze", yacht.YachtName);
            Assert.Equal("PD1234", yacht.CallSign);
            Assert.Equal("244123456", yacht.Mmsi);
        }

        void LogInAsDemo()
        {
            // Logs in with the demo account and makes its key the static key for the calls that
            // follow.
            Api.SetActivationKey(Success(Api.Login(DemoEmail, DemoPassword, DeviceId)).ActivationKey);
        }

        /// <summary>
        /// The data given to Success; fails the test if the call reached Fail instead.
        /// </summary>
        T Success<T>(RestServiceResponse<T> response)
        {
            var (ok, data, error) = Outcome(response);
            Assert.True(ok, "call failed: " + error);
            return data;
        }

        /// <summary>
        /// The message given to Fail; fails the test if the call reached Success instead.
        /// </summary>
        string Failure<T>(RestServiceResponse<T> response)
        {
            var (ok, _, error) = Outcome(response);
            Assert.False(ok, "call succeeded");
            return error;
        }

        // The request is already running: attach the callbacks at once and wait for one of them.
        (bool Ok, T Data, string Error) Outcome<T>(RestServiceResponse<T> response)
        {
            // RunContinuationsAsynchronously keeps the waiting test code from running inside the
            // client's callback thread.
            var done = new TaskCompletionSource<(bool, T, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
            response.Success(data => done.TrySetResult((true, data, null)))
                    .Fail(fail => done.TrySetResult((false, default(T), fail.ErrorMessage)));
            // If neither callback runs within 10 s, the test fails and shows the server's printed
            // lines to help diagnose it.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)), "no answer within 10 s; the server printed:\n" + string.Join("\n", server.Lines));
            return done.Task.Result;
        }
    }
}
