using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Provides reference to animation triggering the event
    /// </summary>
    public sealed class AnimationEventArgs : EventArgs
    {
        /// <summary>
        ///     The source of the event
        /// </summary>
        public readonly Animation Source;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AnimationEventArgs"/> class.
        /// </summary>
        /// <param name="animation">The animation.</param>
        public AnimationEventArgs(Animation animation)
        {
            // The reference is stored as given; null is not rejected.
            Source = animation;
        }
    }
}
