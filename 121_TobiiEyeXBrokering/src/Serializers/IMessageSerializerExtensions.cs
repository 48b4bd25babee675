/*
 * Adds a Serialize overload that writes a bag into a new in-memory stream and returns it rewound
 * to the start; the caller owns the stream.
 */
namespace Tobii.EyeX.Brokering.Serializers
{
    using System.IO;
    using MessageModel;
    using Common.PropertyBag;
    using Tobii.Interaction;

    public static class IMessageSerializerExtensions
    {
        public static Stream Serialize(this IMessageSerializer self, IPropertyBag message)
        {
            var outputStream = new MemoryStream();
            self.Serialize(outputStream, message);
            outputStream.Position = 0; // Don't forget to set the position back to 0.
            return outputStream;
        }
    }
}
