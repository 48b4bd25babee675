using Briteza.EyeTracking.Core.EyeTracker;
using Briteza.Overlays.Core.Models.Types;
using Briteza.Overlays.Player.Models.IO;
using Briteza.Phoenix.Overlay.Wpf.Utils.Extensions;

namespace Briteza.Phoenix.Overlay.Wpf.GazeProvider;

///<summary>An implementation of <see cref="IOverlaysGazeProvider"/>.</summary>
public class OverlaysGazeProvider : IOverlaysGazeProvider
{
    ///<summary>The eye tracker.</summary>
    private readonly IEyeTracker _eyeTracker;

    ///<summary>Initializes an instance of the <see cref="OverlaysGazeProvider"/> class.</summary>
    ///<param name="eyeTracker">The eye tracker.</param>
    public OverlaysGazeProvider(IEyeTracker eyeTracker)
    {
        _eyeTracker = eyeTracker;
    }

    ///<inheritdoc/>
    public Point GazePoint { get; private set; }

    ///<inheritdoc/>
    public void Start()
    {
        // Removing the handler before adding it makes Start idempotent, so several calls never
        // subscribe twice.
        _eyeTracker.FilteredGazePoint -= OnFilteredGazePointUpdated;
        _eyeTracker.FilteredGazePoint += OnFilteredGazePointUpdated;
    }

    ///<inheritdoc/>
    public void Stop()
    {
        // Stopping keeps the last GazePoint; the value is not reset.
        _eyeTracker.FilteredGazePoint -= OnFilteredGazePointUpdated;
    }

    //---------------------------------------------------------------------------------------------

    ///<summary>Invoked when filtered gaze point is updated.</summary>
    ///<param name="sender">The send of the event.</param>
    ///<param name="e">The event arguments.</param>
    private void OnFilteredGazePointUpdated(object sender, GazePointEventArgs e)
    {
        // The point is stored without any scaling, in the screen coordinates the eye tracker
        // reports.
        GazePoint = e.PointOnScreen.ToOverlaysPoint();
    }
}
