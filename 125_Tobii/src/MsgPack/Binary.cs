using System;
using System.Text;

namespace MsgPack
{
	internal static class Binary
	{
		public static readonly byte[] Empty = new byte[0];

		/// <summary>
		///		Converts BLOB to hex notation (upper case) string (ex. 0x0123456789ABCDEF process ordered byte sequence).
		/// </summary>
		/// <param name="blob">BLOB.</param>
		/// <returns>Hex notation string.</returns>
		public static string ToHexString( byte[] blob )
		{
			return ToHexString( blob, true );
		}

		/// <summary>
		///		Converts BLOB to hex notation (upper case) string (ex. 0x0123456789ABCDEF process ordered byte sequence).
		/// </summary>
		/// <param name="blob">BLOB.</param>
		/// <param name="withPrefix">Whether result should have '0x' prefix or not.</param>
		/// <returns>Hex notation string.</returns>
		public static string ToHexString( byte[] blob, bool withPrefix )
		{
			// Null and empty input both give an empty string, even when a prefix was asked for.
			if ( blob == null || blob.Length == 0 )
			{
				return String.Empty;
			}

			// Two characters per byte plus two for "0x", so the builder never grows.
			StringBuilder buffer = new StringBuilder( blob.Length * 2 + ( withPrefix ? 2 : 0 ) );
			ToHexStringCore( blob, buffer, withPrefix );

			return buffer.ToString();
		}

		/// <summary>
		///		Converts BLOB to hex notation (upper case) string (ex. 0x0123456789ABCDEF process ordered byte sequence).
		/// </summary>
		/// <param name="blob">BLOB.</param>
		/// <param name="buffer">Buffer to store the result.</param>
		public static void ToHexString( byte[] blob, StringBuilder buffer )
		{
			if ( blob == null || blob.Length == 0 )
			{
				return;
			}

			// This overload always writes the "0x" prefix, and appends nothing for null or empty
			// input.
			ToHexStringCore( blob, buffer, true );
		}

		private static void ToHexStringCore( byte[] blob, StringBuilder buffer, bool withPrefix )
		{
			if ( withPrefix )
			{
				buffer.Append( "0x" );
			}

			foreach ( var b in blob )
			{
				buffer.Append( ToHexChar( b >> 4 ) );
				buffer.Append( ToHexChar( b & 0xF ) );
			}
		}

		/// <summary>
		/// Expects a nibble from 0 to 15 and gives upper-case digits, for example 11 becomes 'B'.
		/// Larger values give characters past 'F'.
		/// </summary>
		private static char ToHexChar( int b )
		{
			if ( b < 10 )
			{
				return unchecked( ( char )( ( byte )'0' + b ) );
			}

			return unchecked( ( char )( ( byte )'A' + ( b - 10 ) ) );
		}
	}
}
