/*
 * Sends requests to a JSON web API through an injected network service: each message's sub path is
 * appended to a fixed base URL, the body is posted, and the reply is parsed into a BaseIncoming
 * type with its raw text kept. Failures are logged and turned into a Fail status or a null result
 * rather than thrown, except when building the address.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Tobii.Statistics.Client.Utils.Network
{
    public sealed class APIConnection : IDisposable
    {
        public APIConnection(string baseUrl, Common.Infrastructure.ILogger logger, Common.Infrastructure.INetworkService networkService)
        {
            // Sub paths are appended as they stand, so the base must not end in a slash; a sub
            // path starting with one then yields a single separator.
            if(baseUrl.EndsWith("/")) throw new Exception("Base URL must not end with '/'");

            // Enums such as Status are written and read as their names, not numbers.
            _jsonSerializerSettings.Converters.Add(new StringEnumConverter());

            _logger = logger;
            _networkService = networkService;
            _baseURL = baseUrl;
        }

        private readonly string _baseURL;
        private readonly Common.Infrastructure.ILogger _logger;

        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        private Uri ComputeServiceURL(string service)
        {
            return new Uri(_baseURL + service);
        }

        private readonly Common.Infrastructure.INetworkService _networkService;
        
        public BaseIncoming SendData(string url, byte[] data)
        {
            // Built outside the try, so an invalid address throws to the caller.
            var uploadAddress = ComputeServiceURL(url);

            try
            {
                var resultData = _networkService.PostBytes(uploadAddress, data);
                var resultString = Encoding.UTF8.GetString(resultData, 0, resultData.Length);

                // Any failure here, including network errors and unreadable or empty replies, is
                // logged with the byte count and relative url and returned as a Fail status.
                var result = JsonConvert.DeserializeObject<BaseIncoming>(resultString, _jsonSerializerSettings);
                result.RawJSONString = resultString;

                return result;
            }
            catch(Exception e)
            {
                _logger.Warning(String.Format("Could not perform upload {0} bytes to '{1}'. Problem was: '{2}'.", data.Length, url, e.Message));
                return new BaseIncoming() { Status = BaseIncoming.IncomingStatus.Fail };
            }
        }

        public T Call<T>(BaseOutgoing call) 
            where T : BaseIncoming
        {
            /* Convert the C# class to json and back. All members must be declared. */
            var callURL = ComputeServiceURL(call.SubPath);

            try
            {
                /* Convert the outgoing message to JSON data */
                var jsonData = JsonConvert.SerializeObject(call, _jsonSerializerSettings);
                /* Post it */

                var resultString = _networkService.PostString(callURL, jsonData);
                var result = JsonConvert.DeserializeObject<T>(resultString, _jsonSerializerSettings);

                // A null parse result, as from an empty reply, is logged with the address, reply
                // and request JSON and gives null, as any exception does, so callers must check
                // for null.
                if(result == null)
                {
                    _logger.Warning(String.Format("Could not perform call '{2}' at '{0}'. Server result was: '{1}'.", callURL, resultString, jsonData));
                    return default(T);
                }
                else
                {
                    result.RawJSONString = resultString;
                }

                return result;
            }
            catch(Exception e)
            {
                _logger.Warning(e.Message + " " + callURL);
            }

            return null;
        }

        public BaseIncoming Call(BaseOutgoing call)
        {
            return Call<BaseIncoming>(call);
        }

        public void Dispose()
        {

        }
    }
}
