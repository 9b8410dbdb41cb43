/*
 * Runs a RestSharp request asynchronously and routes its outcome to callbacks set through the
 * chained Success, Fail and Always methods. The request starts in the constructor, and
 * ResultHandler calls whichever callbacks are set when the response arrives. Success receives the
 * body deserialized by Json.NET, Fail receives an error text and status, and Always receives a
 * ResponseWrapper in every outcome.
 */
using System;
using RestSharp;
using Newtonsoft.Json;
using System.Net;

namespace TelbeTra.WebService
{
    public class RestServiceResponse<T>
    {
        /// <summary>
        /// There is one callback per kind; calling Success, Fail or Always again replaces the
        /// earlier one.
        /// </summary>
        System.Action<T> _successFunc { get; set; }
        System.Action<FailResponseWrapper> _failFunc { get; set; }
        System.Action<ResponseWrapper<T>> _alwaysFunc { get; set; }

        public RestServiceResponse(RestClient client, RestRequest request)
        {
            this.Init(client, request);
        }

        public void Init(RestClient client, RestRequest request)
        {
            client.ExecuteAsync(request, (result) =>
                {
                    this.ResultHandler(result);
                });
        }

        public void ResultHandler(IRestResponse result)
        {
            try
            {
                // Any status from 1 to 399 counts as success; a status of 0 from a transport
                // failure is a failure.
                if (result.StatusCode != 0 && (int)result.StatusCode < 400)
                {
                    var data = result.Content;
                    // An empty body leaves default(T), so null for reference types and false for
                    // bool.
                    T model = default(T);

                    if (!string.IsNullOrEmpty(data))
                        model = JsonConvert.DeserializeObject<T>(data);

                    if (_successFunc != null)
                        _successFunc(model);

                    if (_alwaysFunc != null)
                        _alwaysFunc(new ResponseWrapper<T>() { StatusCode = HttpStatusCode.OK, Data = model, HasError = false });
                }
                else
                {
                    if (_failFunc != null)
                    {
                        // Falls back to the HTTP status text, or the transport's error when there
                        // is none, when the body is empty or is not a readable ErrorMessage.
                        var errmsg = result.StatusDescription ?? result.ErrorMessage;
                        // Parse errors are swallowed by the empty catch, so errmsg keeps the
                        // fallback text.
                        try
                        {
                            var content = result.Content;
                            if (!string.IsNullOrEmpty(content))
                            {
                                // Example: status 400 with body
                                // {"Message":"Invalid","FieldName":"Email"} yields "Invalid :
                                // Email".
                                var errobj = JsonConvert.DeserializeObject<ErrorMessage>(content);
                                errmsg = errobj.Message;
                                if (!string.IsNullOrEmpty(errobj.FieldName))
                                    errmsg += " : " + errobj.FieldName;
                            }
                        }
                        catch { }
                        _failFunc(new FailResponseWrapper() { ErrorMessage = errmsg, StatusCode = result.StatusCode });
                    }

                    // Always gets only the status description, not the text built for Fail.
                    if (_alwaysFunc != null)
                        _alwaysFunc(new ResponseWrapper<T>() { HasError = true, ErrorMessage = result.StatusDescription, StatusCode = result.StatusCode });
                }
            }
            catch (Exception ex)
            {
                // Reached when deserializing a success body throws or a callback throws; an
                // exception from the success callback therefore also runs Fail and Always.
                if (_failFunc != null)
                    _failFunc(new FailResponseWrapper() { ErrorMessage = ex.Message, StatusCode = result.StatusCode });

                if (_alwaysFunc != null)
                    _alwaysFunc(new ResponseWrapper<T>() { HasError = true, ErrorMessage = ex.Message, StatusCode = result.StatusCode });
            }

        }
    
        /// <summary>
        /// Returns this so calls chain, for example
        /// Call&lt;Event&gt;().Post(m).Success(...).Fail(...).
        /// </summary>
        public RestServiceResponse<T> Success(System.Action<T> func)
        {
            _successFunc = func;
            return this;
        }

        public RestServiceResponse<T> Fail(System.Action<FailResponseWrapper> func)
        {
            _failFunc = func;
            return this;
        }

        public RestServiceResponse<T> Always(System.Action<ResponseWrapper<T>> func)
        {
            _alwaysFunc = func;
            return this;
        }


    }

    public class FailResponseWrapper
    {
        /// <summary>
        /// A status of 0 here means the request failed before any HTTP response arrived.
        /// </summary>
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ResponseWrapper<T>
    {
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool HasError { get; set; }
        public T Data { get; set; }
    }
}
