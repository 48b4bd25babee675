/*
 * Sends a Uri as a MessagePack string made from its ToString text, and rebuilds it by parsing the
 * last read string.
 */
using System;

namespace MsgPack.Serialization.DefaultSerializers
{
	internal sealed class System_UriMessagePackSerializer : MessagePackSerializer<Uri>
	{
		public System_UriMessagePackSerializer( SerializationContext ownerContext )
			: base( ownerContext ) { }

		protected internal override void PackToCore( Packer packer, Uri objectTree )
		{
			packer.PackString( objectTree.ToString() );
		}

		protected internal override Uri UnpackFromCore( Unpacker unpacker )
		{
			// The one-argument Uri constructor throws UriFormatException if the text is not a
			// valid absolute URI.
			return new Uri( unpacker.LastReadData.DeserializeAsString() );
		}
	}
}
