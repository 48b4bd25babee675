/*
 * Space changer for screen bounds given explicitly: it reports the constructor's rectangle as the
 * screen bounds and reads the display size from the "eyeTracking.displaySize" state, and
 * SpaceChangerBase builds the conversions from these two values.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Server.Common;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Brokering.Agents;

/// <summary>
/// "built in" space changer using explicitly given screen bounds.
/// </summary>
internal class ExplicitSpaceChanger : SpaceChangerBase
{
    private readonly Rectangle _screenBounds;
    /// <summary>
    /// Null when no container exists for the display-size path.
    /// </summary>
    private readonly IStateValueContainer<Size> _displaySizeState;

    public ExplicitSpaceChanger(Rectangle screenBounds, IStateManager stateManager)
    {
        _screenBounds = screenBounds;
        var client = new StateValueContainerClient(stateManager);
        PropertyPath displaySizePath = new PropertyPath("eyeTracking.displaySize");
        _displaySizeState = client.GetContainer<Size>(displaySizePath);

        // A missing display-size state is only logged; GetDisplaySize then returns a default size.
        if (_displaySizeState == null)
        {
            this.LogError($"Unable to find state with path: {displaySizePath}");
        }
    }

    protected override Rectangle GetScreenBounds()
    {
        return _screenBounds;
    }
    
    protected override Size GetDisplaySize()
    {
        // A missing container gives a default size rather than an exception.
        return _displaySizeState != null ? _displaySizeState.Value : default(Size);
    }
}
