/*
 * Looks up the machine's public IP address with an HTTP GET on a background thread. The trimmed
 * response goes into a static property, which callers read after awaiting the returned task.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;

using Briteza.Shared.Common.Logging;


namespace Briteza.Access.Metrics.Utils
{
    internal static class IpUtility
    {
        private const string ClassId = nameof(IpUtility);

        public static string ExternalIp { get; private set; }

        public static Task UpdateExternalIp(ILogger logger)
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("User-Agent", "curl");
                        // The URL comes from the PublicIpServiceUrl app setting, with a fixed
                        // fallback when that setting is absent.
                        var task = client.GetStringAsync(ConfigurationManager.AppSettings["PublicIpServiceUrl"] ?? "http://ifconfig.me/ip");
                        // Waits at most 5,000 ms; on timeout ExternalIp keeps its previous value
                        // (null if no lookup has succeeded), and a failed request throws from Wait
                        // into the catch below.
                        if (task.Wait(5 * 1000 /*ms*/) && task.IsCompleted)
                        {
                            ExternalIp = task.Result.Trim();
                        }
                        else
                        {
                            logger.InfoCallerData(ClassId, "Couldn't determine public IP address.", nameof(UpdateExternalIp));
                        }
                    }
                }
                catch (Exception _ex)
                {
                    logger.ErrorCallerData(ClassId, "Unable to determine public IP address.", _ex, nameof(UpdateExternalIp));
                }
            });
        }
    }
}
