/*
 * Watches the engine's guest calibration key binding state as a string value through the base
 * observer.
 */
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class GuestCalibrationBindingStateObserver : ExtendedEngineStateObserver<string>
    {
        public GuestCalibrationBindingStateObserver(IContext context) : base(context, "keybindings.GuestCalibration") { }
    }
}
