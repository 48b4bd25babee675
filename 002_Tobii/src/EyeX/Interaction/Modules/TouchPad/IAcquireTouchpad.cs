using System;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    /// Something which acquires a touchpad (i.e. can communicate with a touchpad device) must implement this interface.
    /// Also, it is mandatory to register the instance with ISynapticsTouchpadDevice.RegisterAcquirer
    /// </summary>
	public interface IAcquireTouchPad : IKnowIfRunning
	{
        /// <summary>
        /// Event triggered when the value of AcquireTouchPad has changed.
        /// </summary>
		event EventHandler AcquireTouchPadChanged;
        
        /// <summary>
        /// Flag that tracks if a touchpad is acquired
        /// </summary>
		bool AcquireTouchPad { get; }
	}
}
