/*
 * Sends HTTP POST requests through WebClient, using a new client for each call. IsNetworkAvailable
 * is virtual, so subclasses can override it. Failures surface as WebException.
 */
using System;
using System.Net;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.Network
{
    public class NetworkService : INetworkService
    {
        public virtual bool IsNetworkAvailable => true;

        public string PostString(Uri callurl, string jsonpayload)
        {
            using (var wc = new WebClient())
            {
                // Only the string upload sets a JSON content type. PostBytes sends its data with
                // no content type.
                wc.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                return wc.UploadString(callurl, "POST", jsonpayload);
            }
        }

        public byte[] PostBytes(Uri uri, byte[] data)
        {
            using (var wc = new WebClient())
            {
                // UploadData without a method argument sends a POST and returns the response body
                // bytes.
                return wc.UploadData(uri, data);
            }
        }
    }
}
