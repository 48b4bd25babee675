/*
 * Holds one user calibration, its timestamp text, point count and raw bytes, with value equality:
 * two instances are equal when all three fields match, comparing the byte arrays element by
 * element.
 */
namespace Tobii.EyeX.Config
{
	public class UserCalibrationData
	{
		public UserCalibrationData( string timestamp, int numberOfCalibrationPoints, byte[] data )
		{
			Timestamp = timestamp;
			NumberOfCalibrationPoints = numberOfCalibrationPoints;
			Data = data;
		}

		public string Timestamp { get; set; }
		public int NumberOfCalibrationPoints { get; set; }
		public byte[] Data { get; set; }

		public static bool operator ==( UserCalibrationData data1, UserCalibrationData data2 )
		{
			// Same reference, including both null, counts as equal before any member is read.
			if( ReferenceEquals( data1, data2 ) )
				return true;

			if( ReferenceEquals( data1, null ) || ReferenceEquals( data2, null ) )
				return false;

			return data1.Equals( data2 );
		}

		public static bool operator !=( UserCalibrationData data1, UserCalibrationData data2 )
		{
			return !( data1 == data2 );
		}

		public override int GetHashCode()
		{
			// The hash is taken from the array contents, matching the comparison in Equals.
			unchecked
			{
				int hash = 17;
				// Each byte is folded in as hash*31 + b, wrapping on overflow; for Data {1,2} the
				// hash is (17*31+1)*31+2 = 16370.
				foreach( var b in Data )
					hash = hash * 31 + b;
				return hash;
			}
		}

		public override bool Equals( object obj )
		{
			if( obj == null )
				return false;

			var other = obj as UserCalibrationData;

			if( other == null )
				return false;

			// string.Equals here is an ordinal comparison.
			if( !Timestamp.Equals( other.Timestamp ) )
				return false;

			if( NumberOfCalibrationPoints != other.NumberOfCalibrationPoints )
				return false;

			if( Data.Length != other.Data.Length )
				return false;

			for( int i = 0; i < Data.Length; i++ )
			{
				if( Data[i] != other.Data[i] )
					return false;
			}

			return true;
		}
	}
}
