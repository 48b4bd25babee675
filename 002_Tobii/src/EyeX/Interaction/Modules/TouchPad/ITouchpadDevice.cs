using System;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    /// A device for touch pad input.
    /// </summary>
	public interface ITouchpadDevice : IDisposable, IRunnable, IKnowIfRunning
	{
        /// <summary>
        /// Will be true if a device has been found and it is running.
        /// </summary>
		bool Connected { get; }

        /// <summary>
        /// Will be true if touchpad devices supports multi-finger gestures, typically Synaptics or Elan. Will be false for Precision Touchpads.
        /// </summary>
		bool TouchPadSupportsMultiFinger { get; }

        /// <summary>
        /// Connects any touchpads that are not already connected.
        /// </summary>
		void ConnectAny();

        /// <summary>
        /// Lets callers treat touchpads that report poor quality input differently.
        /// </summary>
        bool IsPoorQualityTouchpad();

        /// <summary>
        /// Will be true if the scroll direction is reversed, false if it is not.
        /// </summary>
		bool IsScrollDirectionReversed { get; }
	}
}
