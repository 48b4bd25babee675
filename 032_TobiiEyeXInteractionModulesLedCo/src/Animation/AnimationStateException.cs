using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Triggered when trying to call or access members wich are illegal during current animation state
    /// </summary>
    public class AnimationStateException : Exception
    {
        /// <summary>
        /// The parameterless constructor gives an empty message instead of the framework's default
        /// text.
        /// </summary>
        public AnimationStateException() : base(string.Empty)
        {
        }

        /// <summary>
        /// This is the constructor used for all state violations in Animation.
        /// </summary>
        public AnimationStateException(string message) : base(message)
        {
        }

        public AnimationStateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
