// Stand-in for the logbook web service that the client in TelbeTra.WebService calls, written
// from the client's calls. This file holds its state (in memory, seeded from logbook-data.json)
// and the checks of the values the client sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using TelbeTra.WebService;

namespace LogbookService
{
    public class Account
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public YachtPropertiesGetResponseModel Yacht { get; set; } = new YachtPropertiesGetResponseModel();
    }

    public class EventRecord : EventResponseModel
    {
        [JsonIgnore]
        public string Owner { get; set; }
    }

    public record PictureRecord(string Owner, byte[] Bytes, string Latitude, string Longitude, string Timestamp);

    public record Fix(string Owner, double Latitude, double Longitude, DateTimeOffset Time);

    /// <summary>
    /// All state; callers lock it while they read or change it.
    /// </summary>
    public class Logbook
    {
        public List<EventTypeGetResponseModel> EventTypes { get; set; } = new List<EventTypeGetResponseModel>();
        public List<Account> Accounts { get; set; } = new List<Account>();

        [JsonIgnore]
        public Dictionary<string, string> Keys { get; } = new Dictionary<string, string>();
        [JsonIgnore]
        public Dictionary<long, EventRecord> Events { get; } = new Dictionary<long, EventRecord>();
        [JsonIgnore]
        public long LastEventKey { get; set; }
        [JsonIgnore]
        public Dictionary<Guid, PictureRecord> Pictures { get; } = new Dictionary<Guid, PictureRecord>();
        [JsonIgnore]
        public List<Fix> Positions { get; } = new List<Fix>();

        public static Logbook Load(string path)
        {
            var options = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip };
            options.Converters.Add(new JsonStringEnumConverter());
            var book = JsonSerializer.Deserialize<Logbook>(File.ReadAllText(path), options);
            book.EventTypes.ForEach(t => t.Choices ??= new List<string>());
            return book;
        }

        public Account FindAccount(string email) =>
            Accounts.Find(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A new key for the account; earlier keys stay valid.
        /// </summary>
        public string IssueKey(Account account)
        {
            var key = Guid.NewGuid().ToString("N");
            Keys[key] = account.Email;
            return key;
        }

        /// <summary>
        /// An invariant-culture number within -limit..limit, else null.
        /// </summary>
        public static double? Coordinate(string text, double limit) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && Math.Abs(v) <= limit ? v : null;

        // A round-trip time with one zone, 'Z' or an offset, as ToDateTimeOffsetFormat writes it.
        static readonly Regex TimeText = new Regex(
            @"^(\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d(\.\d+)?(Z|[+-]\d\d:\d\d))$");

        /// <summary>
        /// A time as the client writes it, with its zone; null when missing or unreadable.
        /// </summary>
        public static DateTimeOffset? Time(string text)
        {
            var match = TimeText.Match(text ?? "");
            return match.Success && DateTimeOffset.TryParse(match.Groups[1].Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                ? time : null;
        }
    }
}
