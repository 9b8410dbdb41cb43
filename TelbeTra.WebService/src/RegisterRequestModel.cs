/*
 * Sign-up details that Api.Register sends to the Register endpoint, together with the device id.
 */
namespace TelbeTra.WebService
{
    public class RegisterRequestModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }
    }
}
