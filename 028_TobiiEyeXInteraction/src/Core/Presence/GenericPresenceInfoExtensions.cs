/*
 * Converts each kind of presence-related stream reading, and a plain activity flag, into the
 * shared GenericPresenceInfo shape so callers can treat every source alike. Each converter starts
 * from a default status, overwrites it through a switch on the source status, and returns a new
 * value; statuses not named in a switch keep the default. Null input returns the default without
 * throwing. Only the user presence converter can set AttentionOnTrackedScreen to true, and none of
 * them set Sender.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;

namespace Tobii.EyeX.Interaction.Core.Presence
{
    /// <summary>
    /// Extension methods to convert presence into Generic presence info
    /// </summary>
    public static class GenericPresenceInfoExtensions
    {
        /// <summary>
        /// Convert UserPresenceData into generic presence info (eg from twilight)
        /// </summary>
        public static GenericPresenceInfo ToGenericPresenceInfo(this UserPresenceData userPresenceData)
        {
            // Unknown is the fallback for null input and for any status not handled below.
            var status = GenericPresenceInfo.PresenceStatus.Unknown;
            var onTrackedScreen = false;

            // A null reading returns early with Unknown status and no attention.
            if (userPresenceData == null)
            {
                return new GenericPresenceInfo
                {
                    AttentionOnTrackedScreen = onTrackedScreen,
                    Status = status
                };
            }

            switch (userPresenceData.Status)
            {
                case UserPresenceStatus.Present:
                    status = GenericPresenceInfo.PresenceStatus.Present;
                    // Present is the only case that marks attention as on the tracked screen; Away
                    // and Unknown leave it false.
                    onTrackedScreen = true;
                    break;
                case UserPresenceStatus.Away:
                    status = GenericPresenceInfo.PresenceStatus.Away;
                    break;
                case UserPresenceStatus.Unknown:
                    status = GenericPresenceInfo.PresenceStatus.Unknown;
                    break;
            }

            return new GenericPresenceInfo
            {
                AttentionOnTrackedScreen = onTrackedScreen,
                Status = status
            };
        }


        /// <summary>
        /// Convert PresenceData (eg from light heart beat) into generic presence info
        /// </summary>
        public static GenericPresenceInfo ToGenericPresenceInfo(this PresenceData presenceData)
        {
            // Same fallback pattern as above: null or an unlisted status yields Unknown, and
            // attention is always false.
            var status = GenericPresenceInfo.PresenceStatus.Unknown;

            if (presenceData == null)
            {
                return new GenericPresenceInfo
                {
                    AttentionOnTrackedScreen = false,
                    Status = status
                };
            }

            switch (presenceData.Status)
            {
                case PresenceStatus.Present:
                    status = GenericPresenceInfo.PresenceStatus.Present;
                    break;
                case PresenceStatus.Away:
                    status = GenericPresenceInfo.PresenceStatus.Away;
                    break;
                case PresenceStatus.Unknown:
                    status = GenericPresenceInfo.PresenceStatus.Unknown;
                    break;
            }

            return new GenericPresenceInfo
            {
                AttentionOnTrackedScreen = false, // light heart beat does not provide screen information at this moment
                Status = status
            };
        }

        /// <summary>
        /// Convert AmbientLightLevelData (eg from light heart beat) into generic presence info
        /// </summary>
        public static GenericPresenceInfo ToGenericPresenceInfo(this AmbientLightLevelData ambientLightLevelData)
        {
            // Ambient light starts at Ignore, not Unknown, so a missing or normal reading maps to
            // Ignore rather than to any presence state.
            var status = GenericPresenceInfo.PresenceStatus.Ignore;

            if (ambientLightLevelData == null)
            {
                return new GenericPresenceInfo
                {
                    AttentionOnTrackedScreen = false,
                    Status = status
                };
            }

            switch (ambientLightLevelData.Status)
            {
                // Good and Unknown light levels both map to Ignore; only NotSupported turns into
                // Error.
                case AmbientLightLevelStatus.Good:
                    status = GenericPresenceInfo.PresenceStatus.Ignore;
                    break;
                case AmbientLightLevelStatus.NotSupported:
                    status = GenericPresenceInfo.PresenceStatus.Error;
                    break;
                case AmbientLightLevelStatus.Unknown:
                    status = GenericPresenceInfo.PresenceStatus.Ignore;
                    break;
            }

            return new GenericPresenceInfo
            {
                AttentionOnTrackedScreen = false, 
                Status = status
            };
        }

        /// <summary>
        /// Convert bool (eg from eye tracking) into generic presence info
        /// </summary>
        public static GenericPresenceInfo ToGenericPresenceInfo(this bool isUserActive)
        {
            

            // Two-way mapping: true gives Present and false gives Away, so this source never
            // reports Unknown, and attention stays false.
            return new GenericPresenceInfo
            {
                AttentionOnTrackedScreen = false,
                Status = isUserActive ? GenericPresenceInfo.PresenceStatus.Present : GenericPresenceInfo.PresenceStatus.Away
            };
        }
    }
}
