/*
 * Contract for a single screen whose brightness can be read and set. SetBrightness takes a
 * CancellationToken, a restore point can be created and restored, and UpdateRestorePoint copies
 * state from another screen.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	public interface IDimmableScreen : IDisposable
	{
		string DeviceName { get; }
		IEnumerable<string> DeviceInstancePaths { get; }

		/// <summary>
		/// Used for logging
		/// </summary>
		string IdForLogging { get; }

		double GetCurrentBrightness();
		void SetBrightness(double brightness, CancellationToken token);
		void CreateRestorePoint();
		void RestoreBrightness();
		void UpdateRestorePoint(IDimmableScreen source, bool isDimmed);
	}
}
