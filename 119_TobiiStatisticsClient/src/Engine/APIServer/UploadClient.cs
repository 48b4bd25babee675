/*
 * Client that UploadManager uses for the upload exchange. IsOnline pings the server, Offer asks
 * whether a session is wanted, and SubmitSession gzips the session bytes and posts them. All three
 * go through the one APIConnection built in the constructor. Offer and SubmitSession take the same
 * ISessionHeader, so the session ID in the upload query string matches the offered one.
 */
namespace Tobii.Statistics.Client.Engine.APIServer
{
    using Tobii.Statistics.Client.Engine.APIServer.Calls.Ping;
    using Tobii.Statistics.Client.Engine.APIServer.Calls.Session;
    using Tobii.Statistics.Client.Utils.Network;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Utils;
    using Tobii.Statistics.Client.Common.Infrastructure;

    public sealed class UploadClient : IDisposable
    {
        private readonly Common.Infrastructure.ILogger _logger;
        private readonly Common.Infrastructure.INetworkService  _networkService;
        private readonly APIConnection _apiConnection;

        public UploadClient(string baseUrl, Common.Infrastructure.ILogger logger, Common.Infrastructure.INetworkService networkService)
        {
            // A trailing '/' is rejected because every path sent through this connection starts
            // with '/'.
            if (baseUrl.EndsWith("/"))
                throw new Exception("Base URL must not end with '/'");

            _apiConnection = new APIConnection(baseUrl, logger, networkService);
            _logger = logger;        
            _networkService = networkService;
        }

        public bool IsOnline()
        {
            // A null reply and any non-Ok status both count as offline.
            var pingResult = _apiConnection.Call<BaseIncoming>(new Ping());
            return pingResult != null && pingResult.Status == BaseIncoming.IncomingStatus.Ok;
        }

        public SessionOfferIncoming Offer(Common.Infrastructure.ISessionHeader header, IList<Common.Sessions.Entry> entries)
        {
            // The header's ClientGuid is sent as UserID, and NumEntries is just the entry count;
            // the entries themselves are not sent here.
            return _apiConnection.Call<SessionOfferIncoming>(new SessionOffer()
            {
                App         = header.App,
                Version     = header.Version,
                UserID      = header.ClientGuid.ToString(),
                NumEntries  = entries.Count,
                MachineID   = header.MachineGuid.ToString(),
                SessionID   = header.SessionGuid.ToString(),
                SessionCount = header.SessionCount
            });
        }

        public BaseIncoming SubmitSession(Common.Infrastructure.ISessionHeader header, byte[] data)
        {
            var compressedData = GZipCompress(data);

            // string.Format renders the session Guid in its default hyphenated form.
            return _apiConnection.SendData(string.Format("/session/upload/json/gz?sessionID={0}",
                                                         header.SessionGuid), compressedData);
        }

        /// <summary>
        /// Compress a byte-array and retur it immediately.
        /// </summary>
        public static byte[] GZipCompress(byte[] data)
        {
            // leaveOpen is true so the MemoryStream survives when the GZipStream is disposed. That
            // inner dispose must come first, because it writes the final gzip block before ToArray
            // copies the bytes.
            using (var source = new MemoryStream(data.Length))
            {
                using (var gs = new System.IO.Compression.GZipStream(source, System.IO.Compression.CompressionMode.Compress, true))
                {
                    gs.Write(data, 0, data.Length);
                }

                return source.ToArray();
            }
        }

        public void Dispose()
        {
            // Intentionally left blank
        }
    }
}
