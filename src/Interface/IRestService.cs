/*
 * Contract for fetching typed JSON and posting JSON bodies over REST.
 */
using RestSharp;

namespace Authentication.BusinessService.Interface
{
    public interface IRestService { T Get<T>(string url); IRestResponse Post(string url, object data); }
}
