/*
 * Builds HoldToggleBehaviourControllerSettings in one of two ways: from hold/toggle keys, cancel
 * keys and a time breakpoint, or by sorting ready-made triggers by name. In the key form, a press
 * fires StartTriggers. The two release patterns differ only in the operator applied to the
 * breakpoint on their Pressed item: GreaterThan for CompleteHoldTriggers and LessThanOrEqualTo for
 * ToggleTriggers. A measured time satisfies exactly one of them; with a 500 ms breakpoint, 800 ms
 * matches the complete-hold pattern and 500 ms matches the toggle pattern.
 */
using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Items;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    public class HoldToggleBehaviourControllerFactory
    {

        public HoldToggleBehaviourControllerSettings CreateHoldToggleBehaviourControllerSettings(CompositeVirtualKey holdToggleKeys, CompositeVirtualKey cancelKeys, TimeSpan breakPointTimeBetweenHoldAndToggle)
        {
            // The cancel keys double as the keys acquired while the behaviour is active.
            var setting = new HoldToggleBehaviourControllerSettings
            {
                KeysToAcquireWhenActive = cancelKeys
            };

            var downTimeConstraintOperator = TilItem.Operator.GreaterThan;
            // Each constraint is a Pressed item; its pattern pairs it with a Released item for the
            // same keys.
            var downTimeConstraint = ButtonItemFromVirtualKey(holdToggleKeys, ButtonState.Pressed);
            downTimeConstraint.TimeConstraintTime = breakPointTimeBetweenHoldAndToggle;
            downTimeConstraint.TimeOperator = downTimeConstraintOperator;

            var upTimeConstraintOperator = TilItem.Operator.LessThanOrEqualTo;
            var upTimeConstraint = ButtonItemFromVirtualKey(holdToggleKeys, ButtonState.Pressed);
            upTimeConstraint.TimeConstraintTime = breakPointTimeBetweenHoldAndToggle;
            upTimeConstraint.TimeOperator = upTimeConstraintOperator;

            // Start fires on a plain press of the hold/toggle keys, whatever the later hold time.
            setting.StartTriggers = new List<InputTriggerBase>()
            {
                new VirtualKeyTrigger(holdToggleKeys, ButtonState.Pressed)
            };

            setting.CompleteHoldTriggers = new List<InputTriggerBase>()
            {
                new TilTrigger(new List<TilPattern>() { new TilPattern(new List<TilItem>() { downTimeConstraint , ButtonItemFromVirtualKey(holdToggleKeys, ButtonState.Released) })})
            };

            setting.ToggleTriggers = new List<InputTriggerBase>()
            {
                new TilTrigger(new List<TilPattern>() { new TilPattern(new List<TilItem>() { upTimeConstraint , ButtonItemFromVirtualKey(holdToggleKeys, ButtonState.Released) })})
            };

            // Cancel fires on release of the cancel keys, not on press.
            setting.CancelTriggers = new List<InputTriggerBase>()
            {
                new VirtualKeyTrigger(cancelKeys, ButtonState.Released)
            };

            return setting;
        }

        public HoldToggleBehaviourControllerSettings CreateHoldToggleBehaviourControllerSettings(IEnumerable<InputTriggerBase> inputTriggers, CompositeVirtualKey keysToAcquireWhenActive)
        {
            var setting = new HoldToggleBehaviourControllerSettings
            {
                KeysToAcquireWhenActive = keysToAcquireWhenActive,
                StartTriggers = new List<InputTriggerBase>(),
                ToggleTriggers = new List<InputTriggerBase>(),
                CompleteHoldTriggers = new List<InputTriggerBase>(),
                CancelTriggers = new List<InputTriggerBase>()
            };

            // Triggers are routed by exact, case-sensitive Name. Any other name, including null,
            // is dropped silently.
            foreach (var inputTrigger in inputTriggers)
            {
                switch (inputTrigger.Name)
                {
                    case "StartTrigger":
                        setting.StartTriggers.Add(inputTrigger);
                        break;
                    case "CancelTrigger":
                        setting.CancelTriggers.Add(inputTrigger);
                        break;
                    case "ToggleTrigger":
                        setting.ToggleTriggers.Add(inputTrigger);
                        break;
                    case "CompleteHoldTrigger":
                        setting.CompleteHoldTriggers.Add(inputTrigger);
                        break;
                    default:
                        break;
                }
            }

            return setting;
        }

        /// <summary>
        /// Picks the item type from the key mix: keyboard keys alone give KeyboardItem, keyboard
        /// plus mouse give a plain ButtonItem, and no keyboard keys give MouseButtonItem, including
        /// a key with neither kind.
        /// </summary>
        protected ButtonItem ButtonItemFromVirtualKey(CompositeVirtualKey key, ButtonState state)
        {
            if (key.ContainsKeyboardKeys)
            {
                if (!key.ContainsMouseKeys)
                {
                    return new KeyboardItem(key, state);
                }
                else
                {
                    return new ButtonItem(key, state);
                }
            }
            else
            {
                return new MouseButtonItem(key, state);
            }
        }
    }
}
