using System;

namespace ZalreRia.EyeAssist.Bootstrapper.Services
{
    public interface ILogService
    {
        void Info(string message, Exception exception = null);

        void Warn(string message, Exception exception = null);

        void Error(string message, Exception exception = null);

        void Fatal(string message, Exception exception = null);
    }
}
