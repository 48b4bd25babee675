/*
 * Tells statistics code that recording is always allowed and that transmitting follows the user's
 * TransmitUsageData setting, raising CanTransmitStatisticsChanged whenever that setting changes.
 */
using System;

using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Extensions2
{
    public class StatisticsGuard : IStatisticsGuard, IDisposable
    {
        private readonly IUserSettings _settings;

        public StatisticsGuard(IUserSettings settings)
        {
            _settings = settings;
            // Subscribing in the constructor ties the change notification to this instance's
            // lifetime, and Dispose removes the same handler.
            _settings.RegisterForChangeOf(x => x.TransmitUsageData, OnCanTransmitStatisticsChanged);
        }

        public bool CanRecordStatistics()
        {
            return true;
        }

        public bool CanTransmitStatistics()
        {
            return _settings.TransmitUsageData;
        }

        /// <summary>
        /// Declared for the interface but never raised here, since recording permission never
        /// changes.
        /// </summary>
        public event EventHandler CanRecordStatisticsChanged;

        public event EventHandler CanTransmitStatisticsChanged;
        protected virtual void OnCanTransmitStatisticsChanged()
        {
            CanTransmitStatisticsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _settings.UnregisterForChangeOf(x => x.TransmitUsageData, OnCanTransmitStatisticsChanged);
        }
    }
}
