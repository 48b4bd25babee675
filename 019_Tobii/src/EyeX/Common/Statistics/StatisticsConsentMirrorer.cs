/*
 * Copies the statistics guard's transmit permission into a per-user setting under the
 * local-machine root as "TransmitUsageData". The value is written once when the shared instance is
 * created and again on each change event; Dispose stops further updates.
 */
using System;
using System.ComponentModel.Composition;

using Tobii.Tech.NETCommon.Registry;
using Tobii.Statistics.Client.Common;

namespace Tobii.EyeX.Common.Statistics 
{
	/// <summary>
	/// Exported as one shared instance, so a single subscription and writer exist per container.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class StatisticsConsentMirrorer : IDisposable
	{
		private readonly IStatisticsGuard _statisticsGuard;
		private readonly IUserSettings _userSettings;

		[ImportingConstructor]
		public StatisticsConsentMirrorer(IStatisticsGuard statisticsGuard, IUserSettings userSettings)
		{
			_statisticsGuard = statisticsGuard;
			_userSettings = userSettings;

			_statisticsGuard.CanTransmitStatisticsChanged += StatisticsGuardOnCanRecordAndTransmitStatisticsChanged;
			MirrorValueToLocalMachine();
		}

		private void StatisticsGuardOnCanRecordAndTransmitStatisticsChanged(object sender, EventArgs e)
		{
			MirrorValueToLocalMachine();
		}

		private void MirrorValueToLocalMachine()
		{
			_userSettings.SetBooleanSetting(RegistryKeys.LocalMachinePerUserSettingsRoot, "TransmitUsageData", _statisticsGuard.CanTransmitStatistics());
		}

		public void Dispose()
		{
			_statisticsGuard.CanTransmitStatisticsChanged -= StatisticsGuardOnCanRecordAndTransmitStatisticsChanged;
		}
	}
}
