namespace ZalreRia.EyeAssist.Client.Server
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Where and how the EyeAssist server is reached: a duplex TCP endpoint on this computer.
    /// </summary>
    public static class ServerUtilities
    {
        public const string ServiceAddress = "net.tcp://127.0.0.1:47310/ZalreRia/EyeAssist/Server";

        /// <summary>
        /// True when the EyeAssist server is installed beside this library.
        /// </summary>
        public static bool IsAvailable
        {
            get { return File.Exists(ExecutableUtilities.GetExecutablePath(ExecutableApplication.EyeAssistServer)); }
        }

        /// <summary>
        /// The session stays open while the client runs, so it never times out for want of calls.
        /// </summary>
        public static Binding CreateBinding()
        {
            return new NetTcpBinding(SecurityMode.None)
            {
                SendTimeout = TimeSpan.FromSeconds(30),
                ReceiveTimeout = TimeSpan.FromDays(24)
            };
        }
    }
}
