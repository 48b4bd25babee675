/*
 * Settings for the blur stream: the absence timeout before blurring, which defaults to 2.5 s, and
 * the snooze settings, with a copy constructor and value equality.
 */
using System;
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.Experience.Streaming.Domain.Streams.Blur
{
	public class BlurStreamSettings : IEquatable<BlurStreamSettings>
	{
		public TimeSpan BlurTimeout { get; set; } = TimeSpan.FromSeconds(2.5);
		public SnoozeSettings Snooze { get; set; } = new SnoozeSettings();

		public BlurStreamSettings() {}
		public BlurStreamSettings(BlurStreamSettings fromSettings)
		{
			BlurTimeout = fromSettings.BlurTimeout;
			// The copy gets a new SnoozeSettings built from the source's rather than the same
			// instance.
			Snooze = new SnoozeSettings(fromSettings.Snooze);
		}
		#region IEquatable
        public bool Equals(BlurStreamSettings other)
        {
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return BlurTimeout.Equals(other.BlurTimeout) && Snooze.Equals(other.Snooze);
		}

        public override bool Equals(object obj)
        {
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Object equality also requires the exact same runtime type, so a subclass instance
			// never equals a base instance.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((BlurStreamSettings)obj);
		}

        public override int GetHashCode()
        {
            return (BlurTimeout, Snooze).GetHashCode();
        }
        #endregion
    }
}
