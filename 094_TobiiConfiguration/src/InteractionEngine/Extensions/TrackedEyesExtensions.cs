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
                case Interaction.Framework.TrackedEyes.Left:
                    return TrackedEyes.Left;
                case Interaction.Framework.TrackedEyes.Right:
                    return TrackedEyes.Right;
                case Interaction.Framework.TrackedEyes.Both:
                    return TrackedEyes.Both;
                default:
                    // Any engine value other than the three eye choices throws, so callers need to
                    // catch this.
                    throw new ArgumentOutOfRangeException(nameof(trackedEyes), trackedEyes, null);
            }
        }
    }
}
