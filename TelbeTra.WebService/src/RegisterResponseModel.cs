/*
 * Sign-up result holding the activation key returned by the service.
 */
namespace TelbeTra.WebService
{
    public class RegisterResponseModel
    {
        public string ActivationKey { get; set; }
    }
}
