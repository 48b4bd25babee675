using System;

namespace Tobii.QuavaRia.Common
{
    /// <summary>
    /// Interface common for handling applications logging. This allows us to easily exchange
    /// for any logging framework we might encounter in the future.
    /// </summary>
    public interface ILog : IDisposable
    {
        /// <summary>
        /// Every level takes an exception argument, which implementations receive as null when
        /// there is none.
        /// </summary>
        void Debug(object message, Exception exception);
        void Info(object message, Exception exception);
        void Warn(object message, Exception exception);
        void Error(object message, Exception exception);
        void Fatal(object message, Exception exception);
    }
}
