/*
 * Maps two external tracked-eyes enums onto the configuration's own TrackedEyes, which has the
 * members Left, Right and Both. One source enum comes from the interaction framework and the other
 * from the configuration store. The two switches are parallel: each maps only the left-only,
 * right-only and both-eyes members, and any other value throws ArgumentOutOfRangeException.
 */
using System;
using Tobii.Configuration.Common.Calibration;
using Tobii.Interaction.Framework;
using TrackedEyes = Tobii.Configuration.Common.Calibration.TrackedEyes;

namespace Tobii.Configuration.InteractionEngine.Extensions
{
    public static class TrackedEyesExtensions
    {
        public static TrackedEyes ToConfigTrackedEyes(this Interaction.Framework.TrackedEyes trackedEyes)
        {
            switch (trackedEyes)
            {
                case Interaction.Framework.TrackedEyes.OnlyLeftEye:
                    return TrackedEyes.Left;
                case Interaction.Framework.TrackedEyes.OnlyRightEye:
                    return TrackedEyes.Right;
                case Interaction.Framework.TrackedEyes.Both:
                    return TrackedEyes.Both;
                default:
                    // An undefined value cast to the enum also lands here;
                    // InteractionStateProvider.TryGetProfileData catches this throw inside its own
                    // try block and reports false.
                    throw new ArgumentOutOfRangeException(nameof(trackedEyes), trackedEyes, null);
            }
        }

        /// <summary>
        /// The tracked eyes a profile has in the configuration store.
        /// </summary>
        public static TrackedEyes ToConfigTrackedEyes(this EyeX.Config.TrackedEyes trackedEyes)
        {
            switch (trackedEyes)
            {
                case EyeX.Config.TrackedEyes.TrackOnlyLeftEye:
                    return TrackedEyes.Left;
                case EyeX.Config.TrackedEyes.TrackOnlyRightEye:
                    return TrackedEyes.Right;
                case EyeX.Config.TrackedEyes.TrackBothEyes:
                    return TrackedEyes.Both;
                default:
                    throw new ArgumentOutOfRangeException(nameof(trackedEyes), trackedEyes, null);
            }
        }
    }
}
