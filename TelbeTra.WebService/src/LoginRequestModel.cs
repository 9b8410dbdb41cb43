/*
 * Credentials and device id that Api.Login sends to the Activate endpoint.
 */
namespace TelbeTra.WebService
{
    public class LoginRequestModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }
    }
}
