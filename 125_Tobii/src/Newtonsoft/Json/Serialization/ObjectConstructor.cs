/*
 * Declares a delegate that builds an object from a variable-length argument array.
 */
namespace Newtonsoft.Json.Serialization
{
  public delegate object ObjectConstructor<T>(params object[] args);
}
