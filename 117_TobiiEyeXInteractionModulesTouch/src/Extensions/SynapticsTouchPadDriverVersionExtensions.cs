namespace Tobii.EyeX.Interaction.Modules.TouchPad.Extensions
{
	public static class SynapticsTouchPadDriverVersionExtensions
	{
		/// <summary>
		/// Bytes are read from the top down, so 0x0F020100 gives major 15, middle 2 and minor 1. No
		/// method here reads the low byte.
		/// </summary>
		public static int ToMajorVersion(this long driverVersion)
		{
			//5.2.40 Driver version - major version (byte).
			return (driverVersion == 0) ? 0 : (int)((driverVersion & 0xFF000000) >> 24);
		}

		public static int ToMiddleVersion(this long driverVersion)
		{
			//5.2.40 Driver version - middle version (byte).
			return (driverVersion == 0) ? 0 : (int) ((driverVersion & 0x00FF0000) >> 16);
		}

		public static int ToMinorVersion(this long driverVersion)
		{
			//5.2.40 Driver version - minor version (byte).
			return (driverVersion == 0) ? 0 : (int) ((driverVersion & 0x0000FF00) >> 8);
		}
	}
}
