/*
 * Builds InstantaneousBehaviourControllerSettings either with one trigger on press of the given
 * keys or from a caller-supplied list.
 */
using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    public class InstantaneousBehaviourControllerFactory
    {
        #region Methods

        public InstantaneousBehaviourControllerSettings CreateInstantaneousBehaviourControllerSettings(CompositeVirtualKey activationKeys)
        {
            return new InstantaneousBehaviourControllerSettings()
            {
                Triggers = new List<InputTriggerBase>()
                {
                    new VirtualKeyTrigger(activationKeys, ButtonState.Pressed)
                }
            };
        }

        public InstantaneousBehaviourControllerSettings CreateInstantaneousBehaviourControllerSettings(List<InputTriggerBase> inputTriggers)
        {
            // The caller's list object becomes Triggers itself, so later changes to it alter these
            // settings, and a null list leaves Triggers null.
            return new InstantaneousBehaviourControllerSettings()
            {
                Triggers = inputTriggers
            };
        }

        #endregion
    }
}
