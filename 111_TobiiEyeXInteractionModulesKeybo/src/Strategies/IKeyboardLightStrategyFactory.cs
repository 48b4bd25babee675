/*
 * Builds the gaze and presence lighting strategies and also acts as a presence checker; it is
 * initialized with a light manager and released when done.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    public interface IKeyboardLightStrategyFactory : ICheckPresence
    {
        IKeyboardLightStrategy EnlightZoneAtGaze();
        IKeyboardLightStrategy PresenceStrategy();
        IKeyboardLightStrategy GazeStrategy();
        IKeyboardLightStrategy EverythingExceptKeyboardOnPresence();
        void Inititialize(IKeyboardLightManager keyboardLightManager);
        void Release();
    }
}
