/*
 * Wraps a RestSharp client. Get deserializes a JSON body into T only for a successful 200
 * response, and Post sends an object as a JSON body and returns the raw response. Both calls set
 * BaseUrl on the shared client, so calls on one instance share that state.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Authentication.BusinessService.Interface;
using Newtonsoft.Json;
using RestSharp;

namespace Authentication.BusinessService.Implementation
{
    [ExcludeFromCodeCoverage]
    public class RestService : IRestService
    {
        private readonly IRestClient _restClient;

        public RestService(IRestClient restClient)
        {
            if (restClient != null) _restClient = restClient;
        }

        public virtual T Get<T>(string url)
        {
            _restClient.BaseUrl = new System.Uri(url);
            var request = new RestRequest(Method.GET);
            request.RequestFormat = DataFormat.Json;
            var response = _restClient.Execute(request);
            if (response.IsSuccessful && response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<T>(response.Content);
            }

            // Any other outcome, including non-200 success codes, gives default, which is null for
            // reference types.
            return default;
        }

        public virtual IRestResponse Post(string url, object data)
        {
            _restClient.BaseUrl = new System.Uri(url);
            var request = new RestRequest(Method.POST);
            request.AddJsonBody(data);
            return _restClient.Execute(request);
        }
    }
}
