/*
 * Fetches the list of event types with a GET to EventType, with includeM2M sent as a request
 * parameter. Json.NET deserializes each returned type into the models below, with its value kind,
 * category, optional bounds and choices.
 */
using System.Collections.Generic;

namespace TelbeTra.WebService
{
    public class EventTypeGetRequestModel
    {
        public bool includeM2M { get; set; }
    }

    public class EventTypeGetResponseModel
    {
        public string EventTypeId { get; set; }
        public List<string> Folders { get; set; }
        public EventValueType EventValueType { get; set; }
        public EventCategoryType EventCategory { get; set; }
        public string EventName { get; set; }
        public string UnitSymbol { get; set; }
        /// <summary>
        /// Null when the service sends no bound.
        /// </summary>
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public List<string> Choices { get; set; }
        public int SortOrder { get; set; }
    }

    public class EventType : BaseService
    {
        public RestServiceResponse<List<EventTypeGetResponseModel>> Get(EventTypeGetRequestModel request)
        {
            return base.Get<List<EventTypeGetResponseModel>>("EventType", request);
        }
    }
}
