using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine.APIServer.Calls.Session;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer
{
    public sealed class UploadClient : IDisposable
    {
        private readonly ILogger _logger;
        private readonly INetworkService _networkService;
        private readonly APIConnection _apiConnection;

        /// <summary>
        /// Create upload client for API server.
        /// </summary>
        /// <param name="baseUrl">base url string without trailing slash</param>
        /// <param name="logger">logger</param>
        /// <param name="networkService">network detector</param>
        public UploadClient(string baseUrl, ILogger logger, INetworkService networkService)
        {
            // Paths passed to the connection start with '/', so a trailing slash here would
            // produce "//" in the URL.
            if (baseUrl.EndsWith("/"))
                throw new Exception("Base URL must not end with '/'");
            _apiConnection = new APIConnection(baseUrl, logger, networkService);
            _logger = logger;
            _networkService = networkService;
        }

        /// <summary>
        /// Check status of server.
        /// </summary>
        /// <returns></returns>
        public bool IsOnline()
        {
            var result = _apiConnection.Call<BaseIncoming>(new Calls.Ping.Ping());
            return (result != null && result.Status == BaseIncoming.IncomingStatus.Ok);
        }


        /// <summary>
        /// Offer server a session and four status if we are allowed to upload this kind of session
        /// or if we're banned.
        /// </summary>
        /// <param name="header">session header</param>
        /// <param name="entries">entries to submit</param>
        /// <returns>Null if server communication failed</returns>
        public SessionOfferIncoming Offer(ISessionHeader header, IList<Entry> entries)
        {
            var command = new SessionOffer();
            command.App = header.App;
            command.Version = header.Version;
            command.UserID = header.ClientGuid.ToString();
            command.NumEntries = entries.Count;
            command.MachineID = header.MachineGuid.ToString();
            command.SessionID = header.SessionGuid.ToString();
            command.SessionCount = header.SessionCount;
            var result = _apiConnection.Call<SessionOfferIncoming>(command);
            return result;
        }

        /// <summary>
        /// Submit a session as BLOB to server and receive status back.
        /// 
        /// Server must be ok with the session before uploading is judged ok.
        /// </summary>
        /// <param name="header">describing the session</param>
        /// <param name="data">raw data containing session json entries</param>
        /// <returns>Null or if status is ok.</returns>
        public BaseIncoming SubmitSession(ISessionHeader header, byte[] data)
        {
            byte[] compressed_data = GZipCompress(data);
            // The body is the gzip of the UTF-8 session JSON, and the session id goes in the query
            // string.
            return _apiConnection.SendData("/session/upload/json/gz?sessionID=" + header.SessionGuid, compressed_data);
        }

        /// <summary>
        /// GZip compression algorithm wrapper. 
        /// </summary>
        /// <param name="data">data to compress</param>
        /// <returns>compressed data</returns>
        public static byte[] GZipCompress(byte[] data)
        {
            // data.Length is only a starting capacity; the stream grows if the compressed output
            // is larger. An empty input still yields a valid gzip header and footer.
            using (MemoryStream memory = new MemoryStream(data.Length))
            {
                // leaveOpen is true so the memory stream survives the gzip stream's dispose.
                // Disposing the gzip stream first flushes the final gzip block, so ToArray must
                // come after the inner using.
                using (GZipStream zipStream = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    zipStream.Write(data, 0, data.Length);
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Dot net.. We need to clean up our stuff even though it's senseless..
        /// </summary>
        public void Dispose()
        {

        }
    }
}
