/*
 * Builds HoldBehaviourControllerSettings either from key sets or by sorting ready-made triggers
 * into lists by name.
 */
using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    public class HoldBehaviourControllerFactory
    {
        /// <summary>
        /// Start fires when holdKeys go down with activationModifiers (ModifierKeys.All by
        /// default); complete fires when holdKeys go up and cancel when cancelKeys go down, both
        /// with ModifierKeys.All. The cancel keys are also the keys acquired while the hold is
        /// active.
        /// </summary>
        public HoldBehaviourControllerSettings CreateHoldBehaviourControllerSettings(CompositeVirtualKey holdKeys, CompositeVirtualKey cancelKeys, ModifierKeys activationModifiers = ModifierKeys.All)
        {
                return new HoldBehaviourControllerSettings
                {
                    KeysToAcquireWhenActive = cancelKeys,
                    StartTriggers = new List<InputTriggerBase>()
                    {
                        new VirtualKeyTrigger(holdKeys, ButtonState.Down)
                        {
                            TriggerKeyModifiers = activationModifiers
                        }
                    },
                    CompleteTriggers = new List<InputTriggerBase>()
                    {
                        new VirtualKeyTrigger(holdKeys, ButtonState.Up)
                        {
                            TriggerKeyModifiers = ModifierKeys.All
                        }
                    },
                    CancelTriggers = new List<InputTriggerBase>()
                    {
                        new VirtualKeyTrigger(cancelKeys, ButtonState.Down)
                        {
                            TriggerKeyModifiers = ModifierKeys.All
                        }
                    }
                };
        }

        /// <summary>
        /// Replaces the constructor's default lists with new empty ones and files each trigger by
        /// its exact, case-sensitive Name.
        /// </summary>
        public HoldBehaviourControllerSettings CreateHoldBehaviourControllerSettings(IEnumerable<InputTriggerBase> inputTriggers,
            CompositeVirtualKey keysToAcquireWhenActive)
        {
            var settings = new HoldBehaviourControllerSettings();
            
            // The value is stored as given, so a null argument replaces the constructor's NONE key
            // with null.
            settings.KeysToAcquireWhenActive = keysToAcquireWhenActive;
            settings.StartTriggers = new List<InputTriggerBase>();
            settings.CompleteTriggers = new List<InputTriggerBase>();
            settings.CancelTriggers = new List<InputTriggerBase>();

            foreach (var iTrigger in inputTriggers)
            {
                // A Name that is not one of the three strings, including a null Name, falls
                // through the switch, and that trigger is dropped.
                switch (iTrigger.Name)
                {
                    case "StartTrigger":
                        settings.StartTriggers.Add(iTrigger);
                        break;
                    case "CancelTrigger":
                        settings.CancelTriggers.Add(iTrigger);
                        break;
                    case "CompleteTrigger":
                        settings.CompleteTriggers.Add(iTrigger);
                        break;
                }
            }
            return settings;
        }
    }
}
