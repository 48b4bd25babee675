/*
 * Declares the mouse and keyboard events that an Eye Assist input source raises;
 * EyeAssistHooksWrapper subscribes to each of them and re-raises them as low-level hook events.
 */
using System;
using ZalreRia.EyeAssist.Client.Settings;

namespace Tobii.GazeSelection.EyeAssistInteraction
{
    public interface IEyeAssistInputEvents
    {
        event EventHandler<MouseClientEventArgs> MouseMoved;

        event EventHandler<MouseClientEventArgs> MouseClicked;

        event EventHandler<MouseMovementClientEventArgs> MouseOverrideActiveChanged;

        event EventHandler<KeyboardTypingClientEventArgs> KeyboardOverrideActiveChanged;

        event EventHandler<KeyboardClientEventArgs> KeyboardKeyPressed;
    }
}
