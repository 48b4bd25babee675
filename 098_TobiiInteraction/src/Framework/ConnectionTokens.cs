using System;

namespace Tobii.Interaction.Framework
{
    /// <summary>
    /// Defines common literal names used when connecting to the server.
    /// </summary>
    [CLSCompliant(true)]
    public class ConnectionTokens
    {
        /// <summary>
        /// The get version command
        /// </summary>
        public const string GetVersion = "GET_VERSION";

        /// <summary>
        /// The get minor version command
        /// </summary>
        public const string GetMinorVersion = "GET_MINORVERSION";

        /// <summary>
        /// The connect command
        /// </summary>
        public const string Connect = "CONNECT";
        
        /// <summary>
        /// The client version
        /// </summary>
        public const string ClientVersion = "CLIENT_VERSION";
    
        /// <summary>
        /// The client mode parameter
        /// </summary>
        public const string ClientMode = "CLIENT_MODE";

        /// <summary>
        /// The client identifier parameter
        /// </summary>
        public const string ClientId = "CLIENT_ID";

        /// <summary>
        /// The literal list command
        /// </summary>
        public const string LiteralList = "LITERAL_LIST";
    }
}
