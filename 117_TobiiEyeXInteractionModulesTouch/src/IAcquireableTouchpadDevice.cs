/*
 * A touchpad device that also accepts IAcquireTouchPad objects through RegisterAcquirer.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface IAcquireableTouchpadDevice : ITouchpadDevice
    {
        void RegisterAcquirer(IAcquireTouchPad touchPadAcquirer);
    }
}
