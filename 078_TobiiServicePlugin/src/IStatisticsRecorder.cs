using System;

namespace Tobii.Service.Plugin
{
	/// <summary>
	/// Represents an event/measure recorder.
	/// </summary>
	public interface IStatisticsRecorder : IDisposable
	{
		/// <summary>
		/// Records an event/measure.
		/// </summary>
		/// <param name="key">The event/measure name</param>
		/// <param name="data">Data relating to the event/measure</param>
		void Record(string key, params object[] data);
	}
}
