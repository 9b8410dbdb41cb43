/*
 * Account wraps the two calls made before any key is in use: Register posts to the Register
 * endpoint and Login posts to Activate.
 */
using RestSharp;

namespace TelbeTra.WebService
{
    public class Account: BaseService 
    {
        public RestServiceResponse<RegisterResponseModel> Register(RegisterRequestModel request) 
        {
            return this.Post<RegisterResponseModel>("Register", request);
        }

        public RestServiceResponse<LoginResponseModel> Login(LoginRequestModel request) 
        {
            return this.Post<LoginResponseModel>("Activate", request);
        }
    }
}
