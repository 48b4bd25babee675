/*
 * Adapts the Overlays keyboard commands to the application keyboard by converting each Overlays
 * key with ToWpfKey and forwarding it as a click, press or release. When a key has no WPF
 * equivalent, the command logs a warning and is dropped rather than throwing. ToWpfKey first
 * matches the key by enum name and then falls back to treating its numeric value as a virtual key
 * code.
 */
using Briteza.Common.Logging;
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Keyboard;
using Briteza.Overlays.Player.Models.IO;
using Briteza.Phoenix.Wpf.Common.Input.Keyboard;
using Briteza.Phoenix.Overlay.Wpf.Utils.Extensions;

namespace Briteza.Phoenix.Overlay.Wpf.Keyboard;

///<summary>An implementation of <see cref="IOverlaysKeyboard"/>.</summary>
public class OverlaysKeyboard : IOverlaysKeyboard
{
    ///<summary>A class identifier used for logging.</summary>
    private const string ClassId = nameof(OverlaysKeyboard);

    ///<summary>The logger.</summary>
    private readonly ILog _log;
    ///<summary>The keyboard.</summary>
    private readonly IKeyboard _keyboard;

    ///<summary>Initializes an instance of the <see cref="OverlaysKeyboard"/> class.</summary>
    ///<param name="keyboard">The keyboard.</param>
    ///<param name="log">The log.</param>
    public OverlaysKeyboard(IKeyboard keyboard, ILog log)
    {
        _keyboard = keyboard;
        _log = log;
    }

    ///<inheritdoc/>
    public void Click(Key key)
    {
        var wpfKey = key.ToWpfKey();
        // ToWpfKey returns null only when neither the name match nor the virtual-key lookup finds
        // a key, and the source key is not None.
        if (wpfKey is null)
        {
            _log.WarnCallerData(ClassId, $"Failed to convert '{key}' to WPF equivalent.");
            // The unconvertible key is skipped, so nothing is sent to the keyboard for it.
            return;
        }

        _keyboard.ClickKey(wpfKey.Value);
    }

    ///<inheritdoc/>
    public void Press(Key key)
    {
        var wpfKey = key.ToWpfKey();
        if (wpfKey is null)
        {
            _log.WarnCallerData(ClassId, $"Failed to convert '{key}' to WPF equivalent.");
            return;
        }

        // A press sent here stays down until a matching Release call arrives with a key that
        // converts.
        _keyboard.PressKey(wpfKey.Value);
    }

    ///<inheritdoc/>
    public void Release(Key key)
    {
        var wpfKey = key.ToWpfKey();
        if (wpfKey is null)
        {
            _log.WarnCallerData(ClassId, $"Failed to convert '{key}' to WPF equivalent.");
            return;
        }

        // A failed conversion here can leave a previously pressed key held down.
        _keyboard.ReleaseKey(wpfKey.Value);
    }
}
