/*
 * Base of every service class: each verb helper funnels into Request, which builds a RestSharp
 * request, adds auth, parameters and files, and starts it at once through a RestServiceResponse.
 * The ActivationKey set by Init is the only state an instance holds, and it is read on each call.
 * Put and the id-taking Delete append the id as a path segment.
 */
using System.Collections.Generic;
using RestSharp;
using RestSharp.Extensions;
using Newtonsoft.Json;

namespace TelbeTra.WebService
{
    public abstract class BaseService
    {
        public string ActivationKey { get; set; }

        public void Init(string activationKey)
        {
            this.ActivationKey = activationKey;
        }

        public RestServiceResponse<T> Request<T>(string endPoint, Method method, object data = null, Dictionary<string, byte[]> files = null) where T : new()
        {
            var request = new RestRequest(endPoint, method);
            // The header is skipped when the key is null or empty, as for the Account instances
            // that Api creates without calling Init.
            if (!string.IsNullOrEmpty(this.ActivationKey))
                request.AddHeader("Authorization", "BLWS key=" + this.ActivationKey);

            // RestSharp's AddObject adds the object's public properties as request parameters.
            if (data != null)
                request.AddObject(data);

            if (files != null)
            {
                foreach (var key in files.Keys)
                {
                    var fileData = files[key];
                    // Each dictionary key serves as both the form field name and the file name,
                    // and every file is labelled image/jpeg whatever its content.
                    request.AddFile(key, fileData, key, "image/jpeg");
                }
            }

            // A new client per call reads Constants.ApiHost each time, so a changed ApiHost
            // environment variable applies from the next request on.
            var client = new RestClient(Constants.ApiHost);
            // The timeout is in milliseconds: 30 * 1000 gives 30 seconds.
            request.Timeout = 30 * 1000;
            return new RestServiceResponse<T>(client, request);
        }

        public RestServiceResponse<T> Get<T>(string endPoint, object data = null) where T : new()
        {
            return this.Request<T>(endPoint, Method.GET, data);
        }

        public RestServiceResponse<GenericResponse> Get(string endPoint, object data = null) 
        {
            return this.Request<GenericResponse>(endPoint, Method.GET, data);
        }

        public RestServiceResponse<T> Post<T>(string endPoint, object data = null, Dictionary<string, byte[]> files = null) where T: new()
        {
            return this.Request<T>(endPoint, Method.POST, data, files);
        }

        public RestServiceResponse<GenericResponse> Post(string endPoint, object data = null, Dictionary<string, byte[]> files = null) 
        {
            return this.Request<GenericResponse>(endPoint, Method.POST, data, files);
        }

        public RestServiceResponse<T> Put<T>(string endPoint, string id, object data = null) where T : new()
        {
            // Example: Put("Event", "42") requests Event/42 relative to ApiHost.
            var path = endPoint + "/" + id;
            return this.Request<T>(path, Method.PUT, data);
        }

        public RestServiceResponse<GenericResponse> Put(string endPoint, string id, object data = null) 
        {
            var path = endPoint + "/" + id;
            return this.Request<GenericResponse>(path, Method.PUT, data);
        }

        public RestServiceResponse<T> Delete<T>(string endPoint, string id, object data = null) where T : new()
        {
            var path = endPoint + "/" + id;
            return this.Request<T>(path, Method.DELETE, data);
        }

        public RestServiceResponse<GenericResponse> Delete(string endPoint, object data = null) 
        {
            return this.Request<GenericResponse>(endPoint, Method.DELETE, data);
        }
    }
}
