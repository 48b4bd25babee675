/*
 * Declares a delegate that calls on a typed target with arguments and returns TResult.
 */
namespace Newtonsoft.Json.Utilities
{
  internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
