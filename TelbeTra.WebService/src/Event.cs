/*
 * Creates, updates and deletes events at the Event endpoint. Update and Delete put EventKey in the
 * path, so key 42 targets Event/42, and they still send the model as parameters.
 */
namespace TelbeTra.WebService
{
    public class Event : BaseService
    {
        public RestServiceResponse<EventResponseModel> Post(EventRequestModel request) 
        {
            return base.Post<EventResponseModel>("Event", request);
        }

        public RestServiceResponse<EventResponseModel> Update(EventRequestModel request) 
        {
            return base.Put<EventResponseModel>("Event", request.EventKey.ToString(), request);
        }

        public RestServiceResponse<bool> Delete(EventRequestModel request) 
        {
            return base.Delete<bool>("Event", request.EventKey.ToString(), request);
        }
    }
}
