// Stands in for the update server that 003 Briteza.Phoenix.Updater asks for versions and
// downloads (the "ServerUrl" value of HKLM\Software\Tobii Peltemex\Computer Control Updater
// Service), which can't be had. It serves what lies in a folder:
//   <folder>/<api>/<name>/version.txt   the version offered, e.g. 2.0.0.0
//   <folder>/<api>/<name>/<package>     the one other file there, e.g. UpdatePackage.zip
// GET /api/<api>/<name> (api/phoenix/Phoenix, api/phoenix/Updater, api/phoenix/ComputerControlMsi,
// api/neural_classifiers/yolov3-tiny) answers {"version", "url", "checksum" (MD5 hex)}, the url
// pointing at GET /files/<api>/<name>/<package>; anything else is 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace PhoenixUpdateServer
{
    public class UpdateServer : IDisposable
    {
        private const string VersionFile = "version.txt";

        private readonly string _folder;
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _requests = new List<string>();

        public UpdateServer(string folder, string prefix)
        {
            _folder = Path.GetFullPath(folder);
            _listener.Prefixes.Add(prefix);
        }

        /// <summary>
        /// The paths asked for so far, with the status answered: "200 /files/phoenix/Phoenix/UpdatePackage.zip".
        /// </summary>
        public IReadOnlyList<string> Requests
        {
            get { lock (_requests) return _requests.ToList(); }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                var path = context.Request.Url.AbsolutePath;
                var status = Answer(context.Request, context.Response);
                context.Response.Close();

                var line = $"{status} {path}";
                lock (_requests) _requests.Add(line);
                Console.WriteLine(line);
            }
        }

        private int Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (segments.Length == 3 && segments[0] == "api")
            {
                var offer = Path.Combine(_folder, segments[1], segments[2]);
                var package = Directory.Exists(offer) ? Directory.GetFiles(offer).FirstOrDefault(f => Path.GetFileName(f) != VersionFile) : null;
                if (package == null || !File.Exists(Path.Combine(offer, VersionFile)))
                    return response.StatusCode = 404;

                var json = JsonConvert.SerializeObject(new
                {
                    version = File.ReadAllText(Path.Combine(offer, VersionFile)).Trim(),
                    url = $"{request.Url.GetLeftPart(UriPartial.Authority)}/files/{segments[1]}/{segments[2]}/{Uri.EscapeDataString(Path.GetFileName(package))}",
                    checksum = Md5(package)
                });
                Send(response, "application/json", Encoding.UTF8.GetBytes(json));
                return 200;
            }

            if (segments.Length == 4 && segments[0] == "files")
            {
                var file = Path.Combine(_folder, segments[1], segments[2], segments[3]);
                if (!File.Exists(file) || segments.Skip(1).Any(s => s == ".." || s.Contains(Path.DirectorySeparatorChar)))
                    return response.StatusCode = 404;

                Send(response, "application/octet-stream", File.ReadAllBytes(file));
                return 200;
            }

            return response.StatusCode = 404;
        }

        private static void Send(HttpListenerResponse response, string contentType, byte[] content)
        {
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }

        private static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
        }
    }
}
