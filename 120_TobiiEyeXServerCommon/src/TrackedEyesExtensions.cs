/*
 * Maps between the config and framework TrackedEyes enums in both directions: Left, Right and Both
 * pair with OnlyLeftEye, OnlyRightEye and Both.
 */
namespace Tobii.EyeX.Server.Common
{
    using Framework = Tobii.Interaction.Framework;
    using Config = Tobii.EyeX.Config;

    public static class TrackedEyesExtensions
    {
        public static Framework.TrackedEyes ToFrameworkTrackedEyes(this Config.TrackedEyes trackedEyes)
        {
            switch (trackedEyes)
            {
                case Config.TrackedEyes.Left:
                    return Framework.TrackedEyes.OnlyLeftEye;

                case Config.TrackedEyes.Right:
                    return Framework.TrackedEyes.OnlyRightEye;

                case Config.TrackedEyes.Both:
                    return Framework.TrackedEyes.Both;

                // Any other value, such as an integer cast outside the named members, throws
                // instead of falling back to a default.
                default: throw new System.NotSupportedException("Unsupported tracked eyes");
            }
        }

        public static Config.TrackedEyes ToConfigTrackedEyes(this Framework.TrackedEyes trackedEyes)
        {
            switch (trackedEyes)
            {
                case Framework.TrackedEyes.OnlyLeftEye:
                    return Config.TrackedEyes.Left;

                case Framework.TrackedEyes.OnlyRightEye:
                    return Config.TrackedEyes.Right;

                case Framework.TrackedEyes.Both:
                    return Config.TrackedEyes.Both;

                // Framework values outside the three mapped members throw here as well, so a round
                // trip works only for these three.
                default: throw new System.NotSupportedException("Unsupported tracked eyes");
            }

        }
    }
}
