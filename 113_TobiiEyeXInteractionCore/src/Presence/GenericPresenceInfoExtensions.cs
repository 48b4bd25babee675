using Tobii.Tech.NETCommon.TrackingDevice.API.AmbientLight;
using Tobii.Tech.NETCommon.TrackingDevice.API.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.API.UserPresence;

namespace Tobii.EyeX.Interaction.Core.Presence
{
    /// <summary>
    /// Maps each provider's data onto GenericPresenceInfo so that different sources can be
    /// compared.
    /// </summary>
    public static class GenericPresenceInfoExtensions
    {

        /// <summary>
        /// Transforms a UserPresence.UserPresenceData into a GenericPresenceInfo
        /// for easy handling and comparison with other UserPresence types
        /// </summary>
        /// <param name="userPresenceData">Internal UserPresenceData</param>
        /// <returns>Generic info format for easy comparison</returns>
        public static GenericPresenceInfo ToGenericPresenceInfo(this UserPresenceData userPresenceData)
        {
            var presenceStatus = GenericPresenceInfo.PresenceStatus.Unknown;
            var attention = false;

            // Null data gives Unknown with no attention instead of throwing.
            if (userPresenceData == null) {
                return new GenericPresenceInfo()
                {
                    AttentionOnTrackedScreen = attention,
                    Status = presenceStatus,
                };
            }

            switch (userPresenceData.Status)
            {
                case UserPresenceStatus.Present:
                    presenceStatus = GenericPresenceInfo.PresenceStatus.Present;
                    // Only this conversion sets AttentionOnTrackedScreen, and only for Present.
                    // Every other conversion leaves it false.
                    attention = true;
                    break;

                case UserPresenceStatus.Away:
                    presenceStatus = GenericPresenceInfo.PresenceStatus.Away;
                    break;

                case UserPresenceStatus.Unknown:
                // Any unrecognised status value also maps to Unknown.
                default:
                    presenceStatus = GenericPresenceInfo.PresenceStatus.Unknown;
                    break;
            }

            return new GenericPresenceInfo()
            {
                AttentionOnTrackedScreen = attention,
                Status = presenceStatus,
            };
        }

        /// <summary>
        /// Transforms a PresenceData into a GenericPresenceInfo
        /// for easy handling and comparison with other PresenceData types
        /// </summary>
        /// <param name="presenceData">Internal PresenceData</param>
        /// <returns>Generic info format for easy comparison</returns>
        public static GenericPresenceInfo ToGenericPresenceInfo(this PresenceData presenceData)
        {
            var presenceStatus = GenericPresenceInfo.PresenceStatus.Unknown;

            if (presenceData == null)
            {
                return new GenericPresenceInfo()
                {
                    AttentionOnTrackedScreen = false,
                    Status = presenceStatus,
                };
            }

            // Presence data carries no attention information, so AttentionOnTrackedScreen stays
            // false for every status.
            switch (presenceData.Status)
            {
                case PresenceStatus.Present:
                    presenceStatus = GenericPresenceInfo.PresenceStatus.Present;
                    break;

                case PresenceStatus.Away:
                    presenceStatus = GenericPresenceInfo.PresenceStatus.Away;
                    break;

                case PresenceStatus.Unknown:
                default:
                    presenceStatus = GenericPresenceInfo.PresenceStatus.Unknown;
                    break;
            }

            return new GenericPresenceInfo()
            {
                AttentionOnTrackedScreen = false,
                Status = presenceStatus,
            };
        }

        /// <summary>
        /// Transforms a AmbientLightLevelData into a GenericPresenceInfo
        /// for easy handling and comparison with other AmbientLightLevelData types
        /// </summary>
        /// <param name="ambientLightLevelData">Internal AmbientLightLevelData</param>
        /// <returns>Generic info format for easy comparison</returns>
        public static GenericPresenceInfo ToGenericPresenceInfo(this AmbientLightLevelData ambientLightLevelData)
        {
            // The other PresenceProviderTypes should NOT mess with presence in ANY way,
            // therefore this will always be returned
            var presenceStatus = GenericPresenceInfo.PresenceStatus.Ignore;

            // Null light data returns Ignore, not Unknown, so a missing reading never changes
            // presence.
            if (ambientLightLevelData == null)
            {
                return new GenericPresenceInfo()
                {
                    AttentionOnTrackedScreen = false,
                    Status = presenceStatus,
                };
            }

            switch (ambientLightLevelData.Status)
            {
                // Only a sensor error surfaces here, as Error. Every other light status is Ignore.
                case AmbientLightLevelStatus.Error:
                    presenceStatus = GenericPresenceInfo.PresenceStatus.Error;
                    break;

                case AmbientLightLevelStatus.Ok:
                default:
                    presenceStatus = GenericPresenceInfo.PresenceStatus.Ignore;
                    break;
            }

            return new GenericPresenceInfo()
            {
                AttentionOnTrackedScreen = false,
                Status = presenceStatus,
            };

        }

        /// <summary>
        /// Transforms a bool into a GenericPresenceInfo
        /// for easy handling and comparison with other presence type data
        /// </summary>
        /// <param name="isUserActive">if the user is active or not</param>
        /// <returns>Generic info format for easy comparison</returns>
        public static GenericPresenceInfo ToGenericPresenceInfo(this bool isUserActive)
        {
            // There is no Unknown outcome here: input activity is always either Present or Away.
            return new GenericPresenceInfo()
            {
                AttentionOnTrackedScreen = false,
                Status = isUserActive ? GenericPresenceInfo.PresenceStatus.Present : GenericPresenceInfo.PresenceStatus.Away,
            };
        }
    }
}
