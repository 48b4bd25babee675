/*
 * Declares a callback delegate that receives an object and its streaming context.
 */
using System.Runtime.Serialization;

namespace Newtonsoft.Json.Serialization
{
  public delegate void SerializationCallback(object o, StreamingContext context);
}
