/*
 * A read-only contract for the activation manager: the gaze point and activate mode, plus change
 * events for the mode and for the activation and panning keys.
 */
using System;
using System.Windows;

namespace Tobii.EyeX.Interaction.Foundation
{
    public interface IEngineActivationManager
    {
        Point ActivationGazePoint { get; }
        ActivateMode ActivateMode { get; }
        event EventHandler<ActivateModeChangedEventArgs> ActivateModeChanged;
        event EventHandler<IsActivationKeyDownEventArgs> ActivationKeyStateChange;
        event EventHandler<IsPanningKeyDownEventArgs> PanningKeyStateChange;
    }
}
