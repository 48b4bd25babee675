/*
 * Holds the presence-aggregator timing settings. Enabled is fixed to true, and the class has no
 * constraint attributes. Two integer millisecond settings are stored as strings, and each has a
 * TimeSpan property derived from it for callers that need a duration.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    public class PresenceAggregatorSettings : SettingsBase, IFeatureSettings
    {
        public PresenceAggregatorSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        /// <summary>
        /// Has no Setting attribute and no setter, so it always returns true and is never stored.
        /// </summary>
        public bool Enabled => true;

        [Setting("6000")]
        public int InputPresentToAbsentMs
        {
            get => Convert.ToInt32(GetPropertyValue());
            set => SetPropertyValue(value.ToString(CultureInfo.InvariantCulture));
        }

        [Setting("250")]
        public int CheckInputIntervalMs
        {
            get => Convert.ToInt32(GetPropertyValue());
            set => SetPropertyValue(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Computed on each read from the stored integer, so the default "6000" gives a duration of
        /// six seconds.
        /// </summary>
        public TimeSpan InputPresentToAbsentDuration => TimeSpan.FromMilliseconds(this.InputPresentToAbsentMs);

        /// <summary>
        /// The default "250" gives a TimeSpan of a quarter of a second. Changing
        /// CheckInputIntervalMs changes the result on the next read.
        /// </summary>
        public TimeSpan CheckInputInterval => TimeSpan.FromMilliseconds(this.CheckInputIntervalMs);
    }
}
