/*
 * Writes a property bag message to a stream and reads one back.
 */
using System.IO;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Brokering.Serializers
{
	public interface IMessageSerializer
	{
		void Serialize(Stream targetStream, IPropertyBag message);
		IPropertyBag Deserialize(Stream sourceStream);
	}
}
