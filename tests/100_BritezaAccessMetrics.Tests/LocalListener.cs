using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Briteza.Access.Metrics.Tests
{
    /// <summary>
    /// An HTTP listener on this machine that keeps each request's path, headers and body and answers
    /// with the text given for its path (empty by default).
    /// </summary>
    internal sealed class LocalListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _replies;

        public LocalListener(string prefix, Dictionary<string, string> replies)
        {
            _replies = replies;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(Serve);
        }

        public List<(string Path, NameValueCollection Headers, string Body)> Requests { get; } = new List<(string, NameValueCollection, string)>();

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }

                var path = context.Request.Url.AbsolutePath;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    var request = (path, context.Request.Headers, reader.ReadToEnd());
                    lock (Requests)
                    {
                        Requests.Add(request);
                    }
                }

                var bytes = Encoding.UTF8.GetBytes(_replies.TryGetValue(path, out var reply) ? reply : string.Empty);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
