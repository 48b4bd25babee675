// Stands in for the helpdesk API client (ZendeskApi.Client.ZendeskClient and ZendeskApi.Contracts.
// ZendeskDefaultConfiguration): requests are posted or put as JSON to the client's address, files are posted as
// raw bytes with their name in the query, and the JSON replies are read back. The server is the one in the address
// unless the appSettings key "ZendeskApi.ServerAddress" (or ZendeskClient.ServerAddress) names another, e.g.
// http://127.0.0.1:8080/, whose scheme, host and port then replace the address's.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using ZendeskApi.Contracts;
using ZendeskApi.Contracts.Requests;
using ZendeskApi.Contracts.Responses;

namespace ZendeskApi.Contracts
{
    /// <summary>
    /// The credentials sent with each call; none when the token is null.
    /// </summary>
    public class ZendeskDefaultConfiguration
    {
        public ZendeskDefaultConfiguration(string apiToken)
        {
            ApiToken = apiToken;
        }

        public string ApiToken { get; }
    }
}

namespace ZendeskApi.Client
{
    public class ZendeskClient
    {
        public static string ServerAddress { get; set; } = ConfigurationManager.AppSettings["ZendeskApi.ServerAddress"];

        private readonly Uri _address;
        private readonly ZendeskDefaultConfiguration _configuration;

        public ZendeskClient(Uri address, ZendeskDefaultConfiguration configuration)
        {
            _address = string.IsNullOrEmpty(ServerAddress)
                ? address
                : new Uri(new Uri(ServerAddress), address.PathAndQuery);
            _configuration = configuration;
            Request = new RequestResource(this);
            Upload = new UploadResource(this);
        }

        public RequestResource Request { get; }

        public UploadResource Upload { get; }

        private T Send<T>(string method, string query, string contentType, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(new UriBuilder(_address) { Query = query ?? _address.Query.TrimStart('?') }.Uri);
            request.Method = method;
            request.ContentType = contentType;
            request.Accept = "application/json";
            if (_configuration?.ApiToken != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _configuration.ApiToken;
            }
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }

        public class RequestResource
        {
            private readonly ZendeskClient _client;

            internal RequestResource(ZendeskClient client)
            {
                _client = client;
            }

            public RequestResponse Post(RequestRequest request) => Send("POST", request);

            public RequestResponse Put(RequestRequest request) => Send("PUT", request);

            private RequestResponse Send(string method, RequestRequest request)
            {
                var json = JsonConvert.SerializeObject(request);
                return _client.Send<RequestResponse>(method, null, "application/json", Encoding.UTF8.GetBytes(json));
            }
        }

        public class UploadResource
        {
            private readonly ZendeskClient _client;

            internal UploadResource(ZendeskClient client)
            {
                _client = client;
            }

            public UploadResponse Post(UploadRequest request)
            {
                var content = new MemoryStream();
                request.Item.InputStream.CopyTo(content);
                return _client.Send<UploadResponse>("POST", "filename=" + Uri.EscapeDataString(request.Item.FileName), request.Item.ContentType, content.ToArray());
            }
        }
    }
}
