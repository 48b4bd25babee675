namespace ZalreRia.EyeAssist.Client
{
    using System;

    /// <summary>
    /// Where the client layer writes what it does (connecting, starting the server, failures).
    /// </summary>
    public interface ILog
    {
        void Debug(string message);

        void Info(string message);

        void Warn(string message, Exception exception = null);

        void Error(string message, Exception exception = null);
    }
}
