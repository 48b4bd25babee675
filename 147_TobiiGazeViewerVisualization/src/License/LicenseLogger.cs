using Tobii.Licensing;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.Visualization.License
{
	/// <summary>
	/// Logger to be used by the licensing component.
	/// </summary>
	public class LicenseLogger : ILicenseLogger
	{
		/// <summary>
		/// Forwards each licensing message unchanged to the shared application log, mapping Warning
		/// to Log.Warn.
		/// </summary>
		public void Debug(string message)
		{
			Log.Debug(message);
		}

		public void Info(string message)
		{
			Log.Info(message);
		}

		public void Warning(string message)
		{
			Log.Warn(message);
		}

		public void Error(string message)
		{
			Log.Error(message);
		}
	}
}
