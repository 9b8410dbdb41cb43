// Stand-in for the logbook web service that the client in 002_TelbeTraWebService calls, written
// from the client's calls. This file holds its state (in memory, seeded from logbook-data.json)
// and the checks of the values the client sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace LogbookService
{
    // Same numbers as the client's enums, which it reads with Newtonsoft.
    public enum EventValueType : byte { None, Number, Text, Choice }

    public enum EventCategory : byte { Unspecified, General, Environmental, Emergency, M2M }

    public class EventTypeData
    {
        public string EventTypeId { get; set; }
        public List<string> Folders { get; set; } = new List<string>();
        public EventValueType EventValueType { get; set; }
        public EventCategory EventCategory { get; set; }
        public string EventName { get; set; }
        public string UnitSymbol { get; set; }
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public List<string> Choices { get; set; } = new List<string>();
        public int SortOrder { get; set; }
    }

    public class Yacht
    {
        public string YachtName { get; set; }
        public string Description { get; set; }
        public string HomeLocationName { get; set; }
        public double? HomeLocationLatitude { get; set; }
        public double? HomeLocationLongitude { get; set; }
        public string CallSign { get; set; }
        public string Mmsi { get; set; }
        public string Brand { get; set; }
        public string ModelName { get; set; }
        public string BoatType { get; set; }
        public string HullType { get; set; }
        public string EngineBrand { get; set; }
        public double? Length { get; set; }
    }

    public class Account
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public Yacht Yacht { get; set; } = new Yacht();
    }

    public class EventRecord
    {
        [JsonIgnore]
        public string Owner { get; set; }
        public long EventKey { get; set; }
        public string EventTypeId { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Timestamp { get; set; }
        public string Value { get; set; }
    }

    public record PictureRecord(string Owner, byte[] Bytes, string Latitude, string Longitude, string Timestamp);

    public record Fix(string Owner, double Latitude, double Longitude, DateTimeOffset Time);

    /// <summary>
    /// All state; callers lock it while they read or change it.
    /// </summary>
    public class Logbook
    {
        public List<EventTypeData> EventTypes { get; set; } = new List<EventTypeData>();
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
            return JsonSerializer.Deserialize<Logbook>(File.ReadAllText(path), options);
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

        // The client's ToDateTimeOffsetFormat appends the local offset whenever the round-trip
        // text has no '+': so UTC times come as "...Z+00:00" and negative offsets twice
        // ("...-05:00-05:00"). The first zone is the time's own; a repeated one is dropped.
        static readonly Regex TimeText = new Regex(
            @"^(\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d(\.\d+)?(Z|[+-]\d\d:\d\d))([+-]\d\d:\d\d)?$");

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
