/*
 * Hands out loggers looked up either by type or by name.
 */
using System;

namespace Tobii.EyeX.Common.Logging
{
    public interface ILoggerProvider
    {
        ILogger GetLogger(Type type);
        ILogger GetLogger(string name);
    }
}
