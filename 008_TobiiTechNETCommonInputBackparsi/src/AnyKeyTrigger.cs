/*
 * Decides whether the newest token in an InputHistory fires a trigger. AnyKeyTrigger fires on any
 * non-mouse button token. KeyInputTriggerBase has a subclass match the key through CheckKey, then
 * filters by button state, repeat count and, for key-up triggers, how long the key was held.
 * CheckState then applies the modifier rules and, for key-down triggers, a press-and-hold window.
 * When a hold has not lasted long enough yet, CheckState asks the history to schedule a delayed
 * update for the remaining time.
 */
using System.Linq;
using System.Runtime.Serialization;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public class AnyKeyTrigger : InputTriggerBase
    {
        /// <summary>
        /// True for any button token whose button is not a mouse button, whatever its state or
        /// modifiers; other token types never fire.
        /// </summary>
        public override bool Update(InputHistory inputHistory)
        {
            return inputHistory.NewestInputToken is ButtonInputToken buttonInputToken && !VirtualKeyExtensions.IsMouseButton(buttonInputToken.Button);
        }
    }

    /// <summary>
    /// Steps run in a fixed order and each can reject: token type, CheckKey, state, repeat count,
    /// max held time, then CheckState.
    /// </summary>
    [DataContract(Namespace = "Tobii", Name = "KeyInputTriggerBase")]
    public abstract class KeyInputTriggerBase : InputTriggerBase
    {
        /// <summary>
        /// Subclasses decide only whether the token is their key; state and modifier checks stay in
        /// this class.
        /// </summary>
        protected abstract bool CheckKey(ButtonInputToken inputToken);
        
        /// <summary>
        /// ModifierKeys.Any accepts any modifiers and None accepts only the key's own modifier; any
        /// other value must be fully present in the token, with nothing extra (see
        /// ValidateModifiers).
        /// </summary>
        [DataMember(Name = "TriggerKeyModifiers")]
        public ModifierKeys TriggerKeyModifiers { get; set; }
        
        [DataMember(Name = "TriggerState")]
        public ButtonState TriggerState { get; set; }
        
        /// <summary>
        /// Only used for key-down triggers; zero means the trigger fires only while TotalTime is
        /// still within Latency + 10 ms of the press.
        /// </summary>
        [DataMember(Name = "RequiredPressAndHoldTime")]
        public System.TimeSpan RequiredPressAndHoldTime { get; set; }

        /// <summary>
        /// Values of 0 or 1 turn the repeat filter off, and 0 is the default.
        /// </summary>
        [DataMember(Name = "RequiredRepeatCount")]
        public int RequiredRepeatCount { get; set; }

        /// <summary>
        /// Zero turns the check off; any other value is only allowed when TriggerState is Up.
        /// </summary>
        [DataMember(Name = "MaxHeldTime")]
        public System.TimeSpan MaxHeldTime { get; set; }

        protected KeyInputTriggerBase(ButtonState triggerState)
        {
            TriggerState = triggerState;
            RequiredPressAndHoldTime = System.TimeSpan.Zero;
            MaxHeldTime = System.TimeSpan.Zero;
        }

        public override bool Update(InputHistory inputHistory)
        {
            var buttonInputToken = inputHistory.NewestInputToken as ButtonInputToken;
            if (buttonInputToken == null)
            {
                return false;
            }

            if (!CheckKey(buttonInputToken))
            {
                return false;
            }

            if (buttonInputToken.State != TriggerState)
            {
                return false;
            }

            // Passes only when Repeat is a multiple of the count, e.g. with 3, Repeat 0, 3 and 6
            // pass while 1 and 2 do not.
            if (RequiredRepeatCount > 1)
            {
                if ((buttonInputToken.Repeat % RequiredRepeatCount) != 0)                
                {
                    return false;
                }
            }
            if (MaxHeldTime != System.TimeSpan.Zero)
            {
                // The check is made on each Update, so a misconfigured trigger throws only once a
                // matching token reaches this point.
                if (TriggerState != ButtonState.Up)
                {
                    throw new System.Exception("Only key up triggers can have max held time");
                }

                // Go back to our matching key down event
                foreach (var token in inputHistory.Reverse().Skip(1))
                {
                    // Walks backwards from the token before the newest one, assuming the newest is
                    // last in the history; any button token older than MaxHeldTime relative to the
                    // newest rejects.
                    if (token is ButtonInputToken previousButtonInputToken)
                    {
                        if ((buttonInputToken.Timestamp - previousButtonInputToken.Timestamp) > MaxHeldTime)
                        {
                            // We exceeded the max held time
                            return false;
                        }
                    }
                    // Stops at the first earlier token for the same button, whatever its state;
                    // its own gap has already been checked above.
                    if (token is ButtonInputToken keyDownToken && buttonInputToken.Button == keyDownToken.Button)
                    {
                        break;
                    }
                }
            }

            // Modifier and hold-time checks depend on TriggerState and are done last.
            return CheckState(inputHistory, buttonInputToken);
        }

        /// <summary>
        /// Example: trigger LeftControl with token LeftControl|LeftShift on A leaves LeftShift
        /// after the subset step and fails, while token LeftControl alone leaves None and passes.
        /// </summary>
        protected bool ValidateModifiers(ButtonInputToken token)
        {
            if (TriggerKeyModifiers == ModifierKeys.Any)
            {
                // Any modifier will work for this trigger
                return true;
            }
            else if (TriggerKeyModifiers == ModifierKeys.None)
            {
                // With None, a key that is itself a modifier may carry its own family's bits only,
                // e.g. pressing LeftShift reports LeftShift and still passes.
                if (token.Modifiers == ModifierKeys.None)
                {
                    return true;
                }

                // Allow the modifier the key is
                if (token.Button.IsControlKey())
                {
                    return (token.Modifiers & ~(ModifierKeys.LeftControl | ModifierKeys.RightControl)) == 0;
                }
                else if (token.Button.IsAltKey())
                {
                    return (token.Modifiers & ~(ModifierKeys.LeftAlt | ModifierKeys.RightAlt)) == 0;
                }
                else if (token.Button.IsShiftKey())
                {
                    return (token.Modifiers & ~(ModifierKeys.LeftShift | ModifierKeys.RightShift)) == 0;
                }
                else if (token.Button == VirtualKey.LeftMouseButton && token.Modifiers == ModifierKeys.LeftMouseDown)
                {
                    return true;
                }
                else if (token.Button == VirtualKey.RightMouseButton && token.Modifiers == ModifierKeys.RightMouseDown)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if((TriggerKeyModifiers & token.Modifiers) != TriggerKeyModifiers)
            {
                // Every modifier the trigger needs must be present in the token.
                return false;
            }

            // Validate that there are no extra modifiers and ignore
            // the modifiers required by the trigger itself
            var remainingModifiers = token.Modifiers & ~TriggerKeyModifiers;
            // TobiiModifiers never count as extra.
            remainingModifiers &= ~(ModifierKeys.TobiiModifiers);

            // HasFlag needs every bit of the family mask in TriggerKeyModifiers, so a single
            // LeftAlt does not strip the AnyAlt family.
            if (token.Button.IsAltKey() || TriggerKeyModifiers.HasFlag(ModifierKeys.AnyAlt))
            {
                // If the key that was pressed is the alt key and the trigger
                // modifier can be any alt, we filter those out. I.e if the alt + F4 pressed
                remainingModifiers &= ~(ModifierKeys.AnyAlt);
            }
            if (token.Button.IsControlKey() || TriggerKeyModifiers.HasFlag(ModifierKeys.AnyControl))
            {
                remainingModifiers &= ~(ModifierKeys.AnyControl);
            }
            if (token.Button.IsShiftKey() || TriggerKeyModifiers.HasFlag(ModifierKeys.AnyShift))
            {
                remainingModifiers &= ~(ModifierKeys.AnyShift);
            }
            // For the Windows key family the WinKeys mask is stripped, not AnyWin.
            if (token.Button.IsWinKey() || TriggerKeyModifiers.HasFlag(ModifierKeys.AnyWin))
            {
                remainingModifiers &= ~(ModifierKeys.WinKeys);
            }

            // Anything left over is an extra modifier and rejects the token.
            return remainingModifiers == ModifierKeys.None;
        }

        /// <summary>
        /// Down validates modifiers and the hold window, Up validates modifiers only, and any other
        /// state returns false.
        /// </summary>
        protected bool CheckState(InputHistory inputHistory, ButtonInputToken buttonInputToken)
        {
            switch (TriggerState)
            {
                case ButtonState.Down:
                    {
                        if (!ValidateModifiers(buttonInputToken))
                        {
                            return false;
                        }

                        if (RequiredPressAndHoldTime != System.TimeSpan.Zero && buttonInputToken.TotalTime < RequiredPressAndHoldTime)
                        {
                            // Example: required 500 ms with TotalTime 200 ms requests a 300 ms
                            // timer, so the history re-raises Updated once the hold could be
                            // complete.
                            inputHistory.AddNewTimers(new System.Collections.Generic.List<System.TimeSpan>() { RequiredPressAndHoldTime - buttonInputToken.TotalTime });
                            return false;
                        }

                        // Check if we exceded required time
                        if (buttonInputToken.TotalTime > RequiredPressAndHoldTime + buttonInputToken.Latency + System.TimeSpan.FromMilliseconds(10))
                        {
                            // Only a short window past the hold time fires, e.g. required 500 ms
                            // and latency 20 ms allows TotalTime up to 530 ms, so a key held
                            // longer does not fire again.
                            return false;
                        }

                        return true;
                    }
                case ButtonState.Up:
                {
                    return ValidateModifiers(buttonInputToken);
                }
            }
            return false;
        }
    }
}
