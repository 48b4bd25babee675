/*
 * Contract for mouse input: a cursor location that can be read and set, plus click, scroll, press
 * and release calls.
 */
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Mouse;
using Briteza.Overlays.Core.Models.Types;

namespace Briteza.Overlays.Player.Models.IO
{
    public interface IOverlaysMouse
    {
        Point CursorLocation { get; set; }
        /// <summary>
        /// The clicks argument defaults to 1, so a caller that omits it asks for a single click.
        /// </summary>
        void Click(MouseButton button, int clicks = 1);
        /// <summary>
        /// The horizontalAmount argument defaults to 0, so a call with one argument supplies only a
        /// vertical amount.
        /// </summary>
        void Scroll(int verticalAmount, int horizontalAmount = 0);
        void Press(MouseButton button);
        void Release(MouseButton button);
    }
}
