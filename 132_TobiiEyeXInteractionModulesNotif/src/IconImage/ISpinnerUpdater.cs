/*
 * Declares Start and Stop methods, which take no arguments and return nothing.
 */
namespace Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage
{
    public interface ISpinnerUpdater
    {
        void Start();
        void Stop();
    }
}
