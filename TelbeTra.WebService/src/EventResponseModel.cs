/*
 * Event returned by the service, with the same fields as the request model.
 */
namespace TelbeTra.WebService
{
    public class EventResponseModel : EventRequestModel
    {
    }
}
