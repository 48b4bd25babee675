using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using Tobii.EyeX.Troubleshoot.ZendeskApi;
using Xunit;
using ZendeskApi.Client;

namespace Tobii.EyeX.Troubleshoot.Tests
{
    /// <summary>
    /// The support package (Packager) and the helpdesk ticket carrying it.
    /// </summary>
    public class SupportTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "troubleshoot-tests-" + Guid.NewGuid().ToString("N"));

        public SupportTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string WriteFile(string relativePath, string content)
        {
            var path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        private static string[] Entries(string zipFile)
        {
            using (var zip = ZipFile.OpenRead(zipFile))
            {
                return zip.Entries.Select(e => e.FullName.Replace('\\', '/')).ToArray();
            }
        }

        [Fact]
        public void The_package_holds_the_log_the_files_and_folders_and_eye_data_goes_apart()
        {
            // The package folder is on the desktop: here one in the test's folder (XDG user dirs).
            WriteFile("config/user-dirs.dirs", $"XDG_DESKTOP_DIR=\"{Path.Combine(_root, "Desktop")}\"\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            var appender = new CustomRollingAppender { File = Path.Combine(_root, "log", "troubleshoot.log"), Layout = new SimpleLayout() };
            appender.ActivateOptions();
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Root.AddAppender(appender);
            hierarchy.Configured = true;
            LogManager.GetLogger(typeof(SupportTests)).Error("scan failed");
            try
            {
                Packager.Clear();
                Packager.Files.Add(WriteFile("USBDeviceTree.txt", "tree"));
                Packager.AddFolder(Path.Combine(_root, "service"), new List<string> { "*.txt" }, "Service");
                WriteFile("service/service.txt", "service log");
                WriteFile("service/other.bin", "not a log");
                Packager.AddFolder(Path.Combine(_root, "eyedata"), new List<string> { "*.*" }, "EyeData");
                WriteFile("eyedata/image.pgm", "image");

                var package = Packager.CollectPackage();

                Assert.Equal(new[] { "Service/service.txt", "USBDeviceTree.txt", "troubleshoot.log" }, Entries(package[0]).OrderBy(e => e, StringComparer.Ordinal));
                Assert.Equal(new[] { "EyeData/image.pgm" }, Entries(package[1]));
                Assert.StartsWith(Path.Combine(_root, "Desktop", Packager.PackageFolder), package[0]);
            }
            finally
            {
                hierarchy.Root.RemoveAppender(appender);
                appender.Close();
                Packager.Clear();
            }
        }

        [Fact]
        public void A_ticket_reaches_the_helpdesk_with_the_package_uploaded()
        {
            var package = WriteFile("package.zip", "zipped logs");
            var port = FreePort();
            var received = new Dictionary<string, byte[]>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var server = new Thread(() =>
                {
                    for (var i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        lock (received) received[context.Request.Url.PathAndQuery] = body.ToArray();
                        var reply = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.EndsWith("uploads.json")
                            ? "{\"upload\":{\"token\":\"token-1\"}}"
                            : "{\"request\":{\"id\":4711}}");
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true };
                server.Start();
                ZendeskClient.ServerAddress = $"http://127.0.0.1:{port}/";

                var ticketId = new TobiiCustomerSupport().CreateNewTicket(CancellationToken.None, "anna@example.com", "No gaze", "Nothing moves", new[] { package }, "IS4 LARGE 101").Result;

                Assert.Equal(4711, ticketId);
                Assert.True(server.Join(10000));
                Assert.Equal(File.ReadAllBytes(package), received["/api/v2/uploads.json?filename=package.zip"]);
                var request = JObject.Parse(Encoding.UTF8.GetString(received["/api/v2/requests.json"]))["request"];
                Assert.Equal("No gaze", (string)request["subject"]);
                Assert.Equal("anna", (string)request["requester"]["name"]);
                Assert.Equal(new[] { "token-1" }, request["comment"]["uploads"].Select(t => (string)t));
                Assert.Contains(request["custom_fields"], f => (string)f["value"] == "predator_x_27");
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
