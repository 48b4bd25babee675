/*
 * Hands out one lazily created StoringLogger to every caller, whatever type or name is asked for;
 * both level setters do nothing.
 */
namespace Tobii.Tech.NETCommon.Logging
{
  using System;

  public sealed class StoringLoggerFactory : ILoggerProvider
  {
    private ILogger _sharedLogger;

    public ILogger GetLogger(Type type)
    {
      return GetOrCreateLogger();
    }

    public ILogger GetLogger(string name)
    {
      return GetOrCreateLogger();
    }

    public StoringLogger GetStoringLoggerInstance()
    {
      // The cast always succeeds, because _sharedLogger is only ever assigned a StoringLogger.
      return GetOrCreateLogger() as StoringLogger;
    }

    public void SetLoggingLevelDebug()
    {
    }

    public void SetLoggingLevelInfo()
    {
    }

    private ILogger GetOrCreateLogger()
    {
      return _sharedLogger ?? (_sharedLogger = new StoringLogger());
    }
  }
}
