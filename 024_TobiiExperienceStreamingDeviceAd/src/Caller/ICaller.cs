namespace Tobii.Experience.Streaming.DeviceAdapter.Caller
{
  using System;

  /// <summary>
  /// A thread that can receive calls and execute them in separate thread.
  /// </summary>
  public interface ICaller : IDisposable
  {
    /// <summary>
    /// Add call with parameter.
    /// </summary>
    /// <typeparam name="T">Type of param.</typeparam>
    /// <param name="param">Param.</param>
    /// <param name="call">Call to perform.</param>
    void AddCall<T>(T param, Action<T> call);

    /// <summary>
    /// Add call with param function.
    /// </summary>
    /// <typeparam name="T">Type of param.</typeparam>
    /// <param name="param">Param function.</param>
    /// <param name="call">Call to perform.</param>
    void AddCall<T>(Func<T> param, Action<T> call);
  }

  /// <summary>
  /// Creates callers.
  /// </summary>
  public interface ICallerFactory
  {
    /// <summary>
    /// Creates a new caller.
    /// </summary>
    /// <returns>New caller.</returns>
    ICaller Create();
  }
}
