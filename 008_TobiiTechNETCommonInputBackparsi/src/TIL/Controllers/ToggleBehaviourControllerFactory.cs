/*
 * Builds ToggleBehaviourControllerSettings either with one toggle trigger on press of the given
 * keys or from a caller-supplied list.
 */
using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    public class ToggleBehaviourControllerFactory
    {
        #region Methods

        public ToggleBehaviourControllerSettings CreateToggleBehaviourControllerSettings(CompositeVirtualKey activationKeys)
        {
            return new ToggleBehaviourControllerSettings()
            {
                ToggleTriggers = new List<InputTriggerBase>()
                {
                    new VirtualKeyTrigger(activationKeys, ButtonState.Pressed)
                }
            };
        }

        public ToggleBehaviourControllerSettings CreateToggleBehaviourControllerSettings(List<InputTriggerBase> inputTriggers)
        {
            // The caller's list object becomes ToggleTriggers itself, so later changes to it alter
            // these settings, and null stays null.
            return new ToggleBehaviourControllerSettings()
            {
                ToggleTriggers = inputTriggers
            };
        }

        #endregion
    }
}
