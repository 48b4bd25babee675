/*
 * Contract for one blur overlay: blur or unblur it, place it with a System.Drawing rectangle,
 * dismiss it, and pass it battery-saver status.
 */
using System.Drawing;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IBlurScreen
    {
        void Blur();
        void Unblur();
        void SetBounds(Rectangle diuBounds);
        void Dismiss();
        void SetBatterySaverStatus(bool batterySaverOn);
    }
}
