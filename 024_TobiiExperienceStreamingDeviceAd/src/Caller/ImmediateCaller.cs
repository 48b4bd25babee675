/*
 * Runs each call at once on the calling thread, so AddCall returns only after the action finishes;
 * the factory returns a new instance on every Create.
 */
namespace Tobii.Experience.Streaming.DeviceAdapter.Caller
{
  using System;

  internal class ImmediateCaller : ICaller
  {
    public void AddCall<T>(T param, Action<T> call)
    {
      call(param);
    }

    public void AddCall<T>(Func<T> param, Action<T> call)
    {
      call(param());
    }

    public void Dispose()
    {
    }
  }

  /// <summary>
  /// Creates callers.
  /// </summary>
  public class ImmediateCallerFactory : ICallerFactory
  {
    public ICaller Create()
    {
      return new ImmediateCaller();
    }
  }
}
