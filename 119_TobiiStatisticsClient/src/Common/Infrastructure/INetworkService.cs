using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// Network service to send a post request.
    /// </summary>
    public interface INetworkService
    {
        /// <summary>
        /// Is there anything resembling a functional network available?
        /// </summary>
        bool IsNetworkAvailable { get; }

        /// <summary>
        ///     Post string synchronously.
        /// </summary>
        string PostString(Uri callurl, string jsonpayload);

        /// <summary>
        ///     Post data synchronously.
        /// </summary>
        byte[] PostBytes(Uri uri, byte[] data);
    }
}
