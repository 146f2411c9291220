using Calrira.Common;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Calrira.Common
{
    /// <summary>
    /// We need an infrastructure-neutral interface that we can use to match both .Net and Mono's HttpClients
    /// This allows us to build a single PCL to implement the rest of the BCS code.
    /// Tests can therefore use real network implementations where needed or use a fake for faster local unit tests where desired
    /// Devices SHOULD use the platform native client on the device to ensure correct system configuration, included defaults and user settings
    /// </summary>
    public class HttpClientImplementation : IHttpClient
    {
        private readonly HttpClient httpClient;
        public HttpClientImplementation(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        System.Net.Http.Headers.HttpRequestHeaders IHttpClient.DefaultRequestHeaders => httpClient.DefaultRequestHeaders;
        TimeSpan IHttpClient.Timeout { get => httpClient.Timeout; set => httpClient.Timeout = value; }
        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            return await httpClient.SendAsync(request);
        }
    }
}
