/*
 * Builds on IKnowIfRunning with a boolean AcquireTouchPad and a change event. The plain
 * EventHandler carries no new value, so listeners must read the property again when
 * AcquireTouchPadChanged fires.
 */
using System;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface IAcquireTouchPad : IKnowIfRunning
    {
        event EventHandler AcquireTouchPadChanged;
        bool AcquireTouchPad { get; }
    }
}
