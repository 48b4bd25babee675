/*
 * Operations on a blur screen: blur, unblur, set bounds, dismiss, and set battery-saver status.
 */
using System.Drawing;

namespace Tobii.EyeX.Interaction.Modules.Presence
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
