/*
 * Static entry point for the service: Login and Register each build a request model and hand it to
 * a fresh Account, and Call<T> creates a service instance that carries the stored activation key.
 * The key lives in one static property shared by every caller. Login and Register do not set it,
 * so a caller must pass a key to SetActivationKey before using Call<T>.
 */
using System;
using RestSharp;
using Newtonsoft.Json;

namespace TelbeTra.WebService
{
    public static class Api
    {
        public static string ActivationKey 
        { 
            get; 
            set; 
        }

        public static RestServiceResponse<LoginResponseModel> Login(string username, string password, string deviceId)
        {
            var account = new Account();
            var request = new LoginRequestModel()
            {
                Username = username,
                Password = password,
                DeviceId = deviceId
            };
            return account.Login(request);
        }


        public static RestServiceResponse<RegisterResponseModel> Register(string firstName, string lastName, string email , string password, string deviceId)
        {
            var account = new Account();
            var request = new RegisterRequestModel()
            {
                FirstName = firstName,
                LastName = lastName,
                Email = email,
                Password = password,
                DeviceId = deviceId
            };
            return account.Register(request);
        }


        public static void SetActivationKey(string activationKey)
        {
            ActivationKey = activationKey;
        }

        /// <summary>
        /// Throws InvalidOperationException only when the key is null; an empty key passes, but
        /// Request then sends no Authorization header.
        /// </summary>
        public static T Call<T>() where T : BaseService, new()
        {
            if (ActivationKey == null)
                throw new InvalidOperationException("User not login");

            var result = new T();
            result.Init(ActivationKey);
            return result;
        }
    }
}
