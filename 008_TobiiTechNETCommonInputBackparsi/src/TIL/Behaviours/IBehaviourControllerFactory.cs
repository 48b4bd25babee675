/*
 * Contract for building a behaviour controller from the settings object passed to it.
 */
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours
{
    public interface IBehaviourControllerFactory
    {
        BehaviourControllerBase CreateController(
            BehaviourControllerSettingsBase behaviourControllerSettingsBase);
    }
}
