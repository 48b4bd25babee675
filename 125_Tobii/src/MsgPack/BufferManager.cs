using System;


namespace MsgPack
{
	/// <summary>
	/// Caps buffer sizes, so callers can receive a shorter buffer than requested and must use its
	/// Length.
	/// </summary>
	internal static class BufferManager
	{
		/// <summary>
		///		Max <see cref="Byte"/> buffer size 65536.
		/// </summary>
		private const int MaxByteBufferSize = 65536;
		/// <summary>
		///		Max <see cref="Char"/> buffer size 32768.
		/// </summary>
		private const int MaxCharBufferSize = 32768;

		/// <summary>
		///		Creates new <see cref="Byte"/> buffer.
		/// </summary>
		/// <param name="size">Requested buffer size.</param>
		/// <returns>New buffer.</returns>
		public static byte[] NewByteBuffer( int size )
		{
			// A negative size still reaches the array allocation and throws.
			return new byte[ Math.Min( size, MaxByteBufferSize ) ];
		}

		public static char[] NewCharBuffer( int size )
		{
			return new char[ Math.Min( size, MaxCharBufferSize ) ];
		}
	}
}
