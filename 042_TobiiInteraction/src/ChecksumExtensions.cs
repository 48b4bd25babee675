namespace Tobii.Interaction
{
	/// <summary>
	/// Extensions to calculate checksums for structs in Foundation.
	/// </summary>
	internal static class ChecksumExtensions
	{
		internal static int GetChecksum(this Rectangle rect)
		{
			// Combines the four fields with seed 391 and multiplier 23; e.g. all zero fields with
			// int hashes of 0 give ((391*23)*23)*23 = 4757197.
			return (((((391 + rect.X.GetHashCode()) * 23) + rect.Y.GetHashCode()) * 23) + rect.Width.GetHashCode()) * 23 +
			       rect.Height.GetHashCode();
		}
	}
}
