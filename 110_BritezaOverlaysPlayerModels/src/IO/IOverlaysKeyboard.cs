/*
 * Contract for keyboard input: Click a key, or Press and Release it as two separate steps.
 */
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Keyboard;

namespace Briteza.Overlays.Player.Models.IO
{
    public interface IOverlaysKeyboard
    {
        void Click(Key key);
        void Press(Key key);
        void Release(Key key);
    }
}
