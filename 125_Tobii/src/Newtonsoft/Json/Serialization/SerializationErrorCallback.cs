/*
 * Declares an error callback delegate that also receives an ErrorContext alongside the streaming
 * context.
 */
using System.Runtime.Serialization;

namespace Newtonsoft.Json.Serialization
{
  public delegate void SerializationErrorCallback(object o, StreamingContext context, ErrorContext errorContext);
}
