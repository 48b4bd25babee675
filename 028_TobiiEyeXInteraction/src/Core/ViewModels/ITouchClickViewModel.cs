using System;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    /// <summary>
    /// What the touch click view animates: the target appearing, cancelling, activating and being
    /// flicked, and the colour scheme for the background under it.
    /// </summary>
    public interface ITouchClickViewModel
    {
        event EventHandler Appear;

        event EventHandler Cancel;

        event EventHandler Activate;

        event EventHandler SecondActivate;

        event EventHandler Flick;

        event EventHandler FlickStopped;

        event EventHandler<bool> BackgroundIsBright;

        void SetLowBrightnessVisualization(double value);

        void SetHighBrightnessVisualization(double value);
    }
}
