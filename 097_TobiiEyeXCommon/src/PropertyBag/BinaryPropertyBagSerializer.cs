/*
 * Writes a property bag to a binary stream and reads it back as a MutablePropertyBag. Each bag is
 * written as an int property count followed by one name and one value per property. Every value
 * begins with an int: -1 introduces a single item (an int type tag and its payload), while any
 * other count introduces that many values. Reading copies the remaining stream into a byte array
 * and walks it with a pointer held in a DeserializationContext, checking the bounds before each
 * read. Names may also be tokens that index a caller-supplied literal list, and nested bags
 * recurse in both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Utils;

namespace Tobii.EyeX.Common.PropertyBag
{
    public class SerializationConstants
    {
        /// <summary>
        /// Written where a value's element count goes: -1 means one typed item follows, while 0 or
        /// more means that many values follow, each with its own marker.
        /// </summary>
        public static int SingleItem = -1;
    }

    public class BinaryPropertyBagSerializer
    {
        public static Stream Serialize(IPropertyBag bag, bool prependWithSize = false)
        {
            // The MemoryStream is rewound to position 0, so it can be read straight away, for
            // example by Deserialize(Stream, ...).
            var stream = new MemoryStream();
            Serialize(bag, stream, prependWithSize);
            stream.Position = 0;
            return stream;
        }

        public static void Serialize(IPropertyBag bag, Stream stream, bool prependWithSize = false)
        {
            if (prependWithSize)
            {
                using (new StreamSizeHelper(stream))
                {
                    // This call leaves prependWithSize at false, so it takes the else branch while
                    // inside the helper's scope.
                    Serialize(bag, stream);
                }
            }
            else
            {
                var writer = new BinaryWriter(stream);
                Serialize(bag, writer);
                // The writer is flushed but not disposed, so the caller's stream stays open.
                writer.Flush();
            }
        }

        public static void Serialize(IPropertyBag bag, BinaryWriter writer)
        {
            var properties = bag.GetProperties();
            // The count comes first, and DeserializeTo reads it to know how many properties
            // follow.
            writer.Write(properties.Length);

            foreach (var property in properties)
            {
                WriteProperty(property, writer);
            }
        }

        private static void WriteProperty(IProperty property, BinaryWriter writer)
        {
            // The name is written in the length-prefixed form that ReadString reads on the way
            // back.
            writer.WriteUTF8String(property.Name);
            WriteValue(writer, property.Value);
        }

        private static void WriteValue(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write(SerializationConstants.SingleItem);
                writer.Write((int) PropertyValueType.Empty);
                return;
            }
            else if (value is double)
            {
                writer.Write(SerializationConstants.SingleItem);
                writer.Write((int) PropertyValueType.Real);
                writer.Write((double) value);
                return;
            }
            else if (value is string)
            {
                writer.Write(SerializationConstants.SingleItem);
                writer.Write((int) PropertyValueType.String);
                writer.WriteUTF8String((string) value);
                return;
            }
            else if (value is bool)
            {
                // A bool is stored as Integer 1 or 0, so it reads back as an int, not a bool.
                value = (bool) value ? 1 : 0;
                // Fall through to next clause
            }
            if ((value is int) || (value.GetType().IsEnum))
            {
                writer.Write(SerializationConstants.SingleItem);
                writer.Write((int) PropertyValueType.Integer);
                writer.Write((int) value);
            }
            else if (value is byte[])
            {
                writer.Write(SerializationConstants.SingleItem);
                writer.Write((int) PropertyValueType.Blob);

                var blob = (byte[]) value;
                // The length prefix is needed because ReadBlob reads it before copying the bytes.
                writer.Write(blob.Length);
                writer.Write(blob);
            }
            else
            {
                // Convertible objects, Rectangle and Size are first turned into bags, so the bag
                // branch below writes them.
                var objectAsPropertyBag = value as IPropertyBagConvertible;
                if (objectAsPropertyBag != null)
                {
                    value = objectAsPropertyBag.ToPropertyBag();
                }
                else if (value is Tech.NETCommon.Mathematics.Rectangle rectangle)
                {
                    // 092's rectangle and size cannot implement IPropertyBagConvertible (this assembly builds on it).
                    value = rectangle.ConvertToPropertyBag();
                }
                else if (value is Tech.NETCommon.Mathematics.Size size)
                {
                    value = size.ConvertToPropertyBag();
                }

                // Checked before IEnumerable, so a bag that is also enumerable, such as
                // AggregatedPropertyBag, is written as a nested Object. The string and byte[]
                // checks above come earlier for the same reason; otherwise a string would be split
                // into chars.
                if (value is IPropertyBag)
                {
                    //OBS! This property bag will always be wrapper inside an object-type property.
                    writer.Write(SerializationConstants.SingleItem);
                    writer.Write((int) PropertyValueType.Object);
                    Serialize((IPropertyBag) value, writer);
                }
                else if (value is IEnumerable)
                {
                    // A collection writes no marker or tag, only its count; for example, new[] {1,
                    // 2} writes 2, then -1, Integer, 1, then -1, Integer, 2, and ReadValue returns
                    // an object[].
                    var collection = ((IEnumerable) value).Cast<object>().ToArray();
                    writer.Write(collection.Length);
                    foreach (var obj in collection)
                    {
                        WriteValue(writer, obj);
                    }
                }
                else if (value is ulong)
                {
                    writer.Write(SerializationConstants.SingleItem);
                    writer.Write((int) PropertyValueType.UnsignedLong);
                    writer.Write((ulong) value);
                }
                else
                {
                    throw new Exception(string.Format("Unable to serialize type: {0}", value.GetType()));
                }
            }
        }

        #region Deserialization

        #region CustomMutablePropertyBag

        private class CustomMutablePropertyBag : MutablePropertyBag
        {
            /// <summary>
            /// Adds a BasicProperty directly with the decoded name, declared type and value.
            /// </summary>
            public void CreateProperty(string name, object value, Type type)
            {
                AddPropertyInternal(new BasicProperty(name, type, value));
            }

            public void CacheProperties()
            {
                // Exposes the base method publicly; every Deserialize path calls it after all
                // properties have been added.
                base.CacheProperties();
            }
        }

        #endregion

        #region DeserializationContext

        private class DeserializationContext : ScopedGCHandle
        {
            public readonly unsafe byte* pStart;
            public unsafe byte* pCurrent;
            public readonly byte[] Data;
            public readonly string[] LiteralList;

            /// <summary>
            /// pStart is taken from the handle's Address, and offsets into Data are computed as
            /// pCurrent - pStart, so pCurrent must point into the same array.
            /// </summary>
            public unsafe DeserializationContext(byte[] data, byte* pCurrent, string[] literalList)
                : base(data, true)
            {
                Data = data;
                pStart = (byte*)Address.ToPointer();
                this.pCurrent = pCurrent;
                LiteralList = literalList;
            }
        }

        #endregion

        public static IPropertyBag Deserialize(Stream sourceStream, string[] literalList)
        {
            // Only the bytes from the current position to the end are read, so the stream must
            // report its Length.
            var byteArray = new byte[sourceStream.Length - sourceStream.Position];
            var offset = 0;
            while (offset < byteArray.Length)
            {
                // Read may return fewer bytes than asked for, so the loop continues until the
                // array is full; a return of 0 means the data ended early.
                var read = sourceStream.Read(byteArray, offset, byteArray.Length - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException("Unexpected end of serialized data.");
                }
                offset += read;
            }
            return Deserialize(byteArray, literalList);
        }

        public static MutablePropertyBag Deserialize(byte[] data, string[] literalList)
        {
            var bag = new CustomMutablePropertyBag();
            DeserializeTo(bag, data, literalList);
            bag.CacheProperties();
            return bag;
        }

        #region ValueContainer

        private struct ValueContainer
        {
            public readonly object Value;
            public readonly Type Type;

            public ValueContainer(object value, Type type)
            {
                Value = value;
                Type = type;
            }
        }

        #endregion

        private static unsafe void DeserializeTo(CustomMutablePropertyBag bag, byte[] data, string[] literalList)
        {
            // The fixed statement takes the address of data[0], so the array must have at least
            // one element.
            fixed (byte* dataPtr = &data[0])
            {
                using (var context = new DeserializationContext(data, dataPtr, literalList))
                {
                    DeserializeTo(bag, context);
                }
            }
        }

        private static MutablePropertyBag Deserialize(DeserializationContext ctx)
        {
            // A nested bag shares the caller's context, so reading continues at the same cursor,
            // and it is cached before being returned as a value.
            var bag = new CustomMutablePropertyBag();
            DeserializeTo(bag, ctx);
            bag.CacheProperties();
            return bag;
        }

        private static void DeserializeTo(CustomMutablePropertyBag bag, DeserializationContext ctx)
        {
            // A count of zero or less reads no properties.
            var numOfProperties = ReadInt32(ctx);

            for (var i = 0; i < numOfProperties; i++)
            {
                ReadProperty(bag, ctx);
            }
        }

        private static void ReadProperty(CustomMutablePropertyBag bag, DeserializationContext ctx)
        {
            // Looks at the fourth byte of the next int without moving the cursor. In the
            // little-endian form that BinaryWriter writes, that byte is the top byte of a string
            // length, and it is zero for any length below 16,777,216.
            var peekByte = PeekByte(ctx, sizeof(int) - 1);
            string name;
            if (peekByte == 0)
            {
                name = ReadString(ctx);
            }
            else
            {
                // Shifting left then right by 8 drops the top byte and keeps a 24-bit token; for
                // example, bytes 05 00 00 01 read as 0x01000005 and give token 5.
                var nameToken = ReadInt32(ctx) << 8 >> 8;
                if (ctx.LiteralList == null || nameToken < 0 || nameToken >= ctx.LiteralList.Length)
                {
                    throw new InvalidDataException(string.Format("Unexpected literal token: {0}", nameToken));
                }
                name = ctx.LiteralList[nameToken];
            }

            var value = ReadValue(ctx);
            bag.CreateProperty(name, value.Value, value.Type);
        }

        private static ValueContainer ReadValue(DeserializationContext ctx)
        {
            // Either the SingleItem marker or an element count, as written by WriteValue.
            var num = ReadInt32(ctx);

            if (num == SerializationConstants.SingleItem)
            {
                return ReadValueContent(ctx);
            }
            else
            {
                // Every element needs at least its 4-byte marker, so an oversized count fails
                // before the array is allocated; a negative count other than -1 makes the check
                // fail too.
                EnsureAvailable(ctx, (long) num * sizeof (int));
                var collections = new object[num];
                for (var i = 0; i < num; i++)
                {
                    collections[i] = ReadValue(ctx).Value;
                }

                return new ValueContainer(collections, typeof (object[]));
            }
        }

        private static ValueContainer ReadValueContent(DeserializationContext ctx)
        {
            // The tags match those written by WriteValue; any other tag falls through to the
            // exception.
            var valueType = (PropertyValueType) ReadInt32(ctx);

            switch (valueType)
            {
                case PropertyValueType.Empty:
                    return new ValueContainer(null, typeof (object));
                case PropertyValueType.Integer:
                    return new ValueContainer(ReadInt32(ctx), typeof (int));
                case PropertyValueType.Real:
                    return new ValueContainer(ReadDouble(ctx), typeof (double));
                case PropertyValueType.String:
                    return new ValueContainer(ReadString(ctx), typeof (string));
                case PropertyValueType.Blob:
                    return new ValueContainer(ReadBlob(ctx), typeof (byte[]));
                case PropertyValueType.Object:
                    // An Object value recurses with the same context and is typed as IPropertyBag.
                    return new ValueContainer(Deserialize(ctx), typeof (IPropertyBag));
                case PropertyValueType.UnsignedLong:
                    return new ValueContainer(Readulong(ctx), typeof (UInt64));
            }
            throw new Exception(string.Format("Unexpected serialization type: {0}", valueType));
        }

        private static unsafe void EnsureAvailable(DeserializationContext ctx, long count)
        {
            // Remaining is the array length minus the bytes consumed; for example, with 10 bytes
            // and the cursor at offset 8, a 4-byte read throws.
            var remaining = ctx.Data.Length - (ctx.pCurrent - ctx.pStart);
            if (count < 0 || count > remaining)
            {
                throw new EndOfStreamException("Unexpected end of serialized data.");
            }
        }

        private static unsafe byte ReadByte(DeserializationContext ctx)
        {
            EnsureAvailable(ctx, sizeof (byte));
            return *ctx.pCurrent++;
        }

        private static unsafe byte PeekByte(DeserializationContext ctx, int offset)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            EnsureAvailable(ctx, (long) offset + 1);
            return ctx.pCurrent[offset];
        }

        private static unsafe int ReadInt32(DeserializationContext ctx)
        {
            EnsureAvailable(ctx, sizeof (int));
            // Reads the 4 bytes at the cursor as an int, then moves the cursor past them.
            var returnValue = *((int*) ctx.pCurrent);
            ctx.pCurrent += sizeof (int);
            return returnValue;
        }

        private static unsafe double ReadDouble(DeserializationContext ctx)
        {
            EnsureAvailable(ctx, sizeof (double));
            var returnValue = *((double*) ctx.pCurrent);
            ctx.pCurrent += sizeof (double);
            return returnValue;
        }

        private static unsafe string ReadString(DeserializationContext ctx)
        {
            var stringLength = ReadInt32(ctx);
            // A negative or oversized length throws here before any bytes are decoded.
            EnsureAvailable(ctx, stringLength);
            // The cursor is turned back into an array index, because Encoding.UTF8.GetString works
            // on Data, not on the pointer.
            var stringStartIndex = (int) (ctx.pCurrent - ctx.pStart);
            var returnValue = Encoding.UTF8.GetString(ctx.Data, stringStartIndex, stringLength);
            ctx.pCurrent += stringLength;
            return returnValue;
        }

        private static unsafe byte[] ReadBlob(DeserializationContext ctx)
        {
            var byteArrayLength = ReadInt32(ctx);
            // A negative or oversized length throws here before the array is allocated.
            EnsureAvailable(ctx, byteArrayLength);
            var byteArray = new byte[byteArrayLength];
            var byteArrayStartIndex = (int) (ctx.pCurrent - ctx.pStart);
            Array.Copy(ctx.Data, byteArrayStartIndex, byteArray, 0, byteArrayLength);
            ctx.pCurrent += byteArrayLength;
            return byteArray;
        }

        private static unsafe ulong Readulong(DeserializationContext ctx)
        {
            EnsureAvailable(ctx, sizeof (long));
            // The 8 bytes are read as a long and cast without changing their bits; for example, a
            // long of -1 becomes ulong.MaxValue.
            var returnValue = *((long*) ctx.pCurrent);
            ctx.pCurrent += sizeof (long);
            return (ulong) returnValue;
        }

        #endregion
    }
}
