/*
 * Login result holding the activation key returned by the service.
 */
namespace TelbeTra.WebService
{
    public class LoginResponseModel
    {
        public string ActivationKey { get; set; }
    }
}
