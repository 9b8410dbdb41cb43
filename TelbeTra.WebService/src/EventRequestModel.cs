/*
 * Event data sent to the Event endpoint. Coordinates and Timestamp are strings, so callers format
 * them, and EventKey picks the path in Update and Delete.
 */
using System;

namespace TelbeTra.WebService
{
    public class EventRequestModel 
    {
        public Int64 EventKey { get; set; }
        public string EventTypeId { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Timestamp { get; set; }
        public string Value { get; set; }
        public System.IO.Stream Picture { get; set; }
    }
}
