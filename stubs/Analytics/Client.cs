// Stand-in for Segment's analytics client (Segment.Client). Track, Identify and Alias calls are queued as
// messages; Flush (and Dispose) posts them as one JSON batch to <host>/v1/batch with the write key as
// the basic-auth user name. The host is the appSettings value "SegmentHost", else https://api.segment.io.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Segment.Model;

namespace Segment
{
    public class Client : IDisposable
    {
        private const string DefaultHost = "https://api.segment.io";

        private readonly string _writeKey;
        private readonly string _host;
        private readonly List<Dictionary<string, object>> _queue = new List<Dictionary<string, object>>();

        public Client(string writeKey)
        {
            _writeKey = writeKey;
            _host = (ConfigurationManager.AppSettings["SegmentHost"] ?? DefaultHost).TrimEnd('/');
        }

        public void Track(string userId, string eventName) => Track(userId, eventName, null, null);

        public void Track(string userId, string eventName, Properties properties) => Track(userId, eventName, properties, null);

        public void Track(string userId, string eventName, Options options) => Track(userId, eventName, null, options);

        public void Track(string userId, string eventName, Properties properties, Options options)
        {
            Enqueue("track", options, new Dictionary<string, object> { { "userId", userId }, { "event", eventName }, { "properties", Copy(properties) } });
        }

        public void Identify(string userId, Traits traits) => Identify(userId, traits, null);

        public void Identify(string userId, Traits traits, Options options)
        {
            Enqueue("identify", options, new Dictionary<string, object> { { "userId", userId }, { "traits", Copy(traits) } });
        }

        public void Alias(string previousId, string userId, Options options)
        {
            Enqueue("alias", options, new Dictionary<string, object> { { "previousId", previousId }, { "userId", userId } });
        }

        /// <summary>
        /// Posts the queued messages; a failed post is traced and its messages are dropped.
        /// </summary>
        public void Flush()
        {
            List<Dictionary<string, object>> batch;
            lock (_queue)
            {
                if (_queue.Count == 0)
                {
                    return;
                }

                batch = new List<Dictionary<string, object>>(_queue);
                _queue.Clear();
            }

            var body = JsonConvert.SerializeObject(new Dictionary<string, object> { { "batch", batch }, { "sentAt", DateTime.UtcNow.ToString("o") } });
            try
            {
                using (var web = new WebClient { Encoding = Encoding.UTF8 })
                {
                    web.Headers[HttpRequestHeader.ContentType] = "application/json";
                    web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_writeKey + ":"));
                    web.UploadString(_host + "/v1/batch", "POST", body);
                }
            }
            catch (WebException ex)
            {
                Trace.TraceError("Segment: posting {0} messages to {1} failed: {2}", batch.Count, _host, ex.Message);
            }
        }

        public void Dispose()
        {
            Flush();
        }

        /// <summary>
        /// Messages keep a copy, so later changes to the caller's bag don't alter what is sent.
        /// </summary>
        private static Dictionary<string, object> Copy(IDictionary<string, object> values)
        {
            return values == null ? new Dictionary<string, object>() : new Dictionary<string, object>(values);
        }

        private void Enqueue(string type, Options options, Dictionary<string, object> message)
        {
            message["type"] = type;
            message["messageId"] = Guid.NewGuid().ToString();
            message["timestamp"] = DateTime.UtcNow.ToString("o");
            if (options?.Context != null)
            {
                message["context"] = Copy(options.Context);
            }

            lock (_queue)
            {
                _queue.Add(message);
            }
        }
    }
}
