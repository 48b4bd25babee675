namespace Tobii.EyeX.Interaction.Core
{
  using EyeX.Client.Foundation.States;
  using EyeX.Framework;
  using System;
  using System.Windows;

  /// <summary>
  /// A manager responsible for controlling and monitoring the activation of the engine.
  /// </summary>
  public interface IEngineActivationManager
  {
    /// <summary>
    /// Gets the current activation mode. Subscribe to <see cref="ActivateModeChanged" />
    /// to be informed when the value changes.
    /// </summary>
    ActivateMode ActivateMode { get; }

    /// <summary>
    /// Occurs when <see cref="ActivateMode" /> changes.
    /// </summary>
    /// <since>1.4.2</since>
    event EventHandler<ActivateModeChangedEventArgs> ActivateModeChanged;

    /// <summary>
    /// Gets the activation gaze point.
    /// </summary>
    Point ActivationGazePoint { get; }

    /// <summary>
    /// Occurs when key activation is pressed / released.
    /// </summary>
    event EventHandler<IsActivationKeyDownEventArgs> ActivationKeyStateChange;
  }
}
