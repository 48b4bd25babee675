/*
 * Holds a keyboard or button shortcut as four modifier flags plus either a virtual key or a scan
 * code, and converts it to and from a text form and into an input trigger. One constructor parses
 * the text that Serialize produces and the other builds the data from a live button token; both
 * only set properties that are read-only from outside. Serialize writes the modifiers in Ctrl,
 * Shift, Alt, Win order, followed by either an SC_ scan-code part or the virtual key name.
 * CreateTrigger and GetModifiers turn the same flags into a trigger carrying a matching modifier
 * mask.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    /// <summary>
    /// This class contains the data for an input shortcut (button / key combination).
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This class cannot be split up without causing more disadvantages"), SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This class cannot be further reduced")]
    public class ShortcutData
    {
        /// <summary>
        /// Creates shortcut data from a serialized shortcut.
        /// </summary>
        /// <param name="key">A shortcut that has been encoded by the Serialize() function.</param>
        public ShortcutData(string key)
        {
            // A null or empty key leaves every flag false, ActivationKey at its default value and
            // ScanCode null.
            if (!string.IsNullOrEmpty(key))
            {
                // Modifier tokens are found anywhere in the string with a case-sensitive ordinal
                // search, so their order does not matter when parsing.
                if (key.Contains("CTRL+"))
                {
                    IsCtrlKeyIncluded = true;
                }

                if (key.Contains("SHIFT+"))
                {
                    IsShiftKeyIncluded = true;
                }

                if (key.Contains("ALT+"))
                {
                    IsAltKeyIncluded = true;
                }

                if (key.Contains("WIN+"))
                {
                    IsWinKeyIncluded = true;
                }

                // Whatever follows the last plus sign is the key part, and with no plus sign
                // LastIndexOf returns -1 so the whole string is used; for example
                // "CTRL+ALT+SC_30_EX" gives "SC_30_EX".
                int lastIndexOf = key.LastIndexOf("+", StringComparison.OrdinalIgnoreCase);
                string actualKey = key.Substring(lastIndexOf + 1);
                // A string ending in a plus sign yields an empty key part, so neither
                // ActivationKey nor ScanCode is set.
                if (!string.IsNullOrEmpty(actualKey))
                {
                    if (actualKey.StartsWith("SC_"))
                    {
                        var scString = actualKey.Substring(3);
                        // Trace: "30_EX" finds "_EX" at index 2, so the key is marked extended and
                        // trimmed to "30"; a suffix at index 0 is not taken as the marker because
                        // the test is greater than zero.
                        var extendedIndex = scString.LastIndexOf("_EX", StringComparison.OrdinalIgnoreCase);
                        if (extendedIndex > 0)
                        {
                            IsExtendedKey = true;
                            scString = scString.Remove(extendedIndex);
                        }
                        
                        // int.Parse throws FormatException for a non-numeric remainder, so a
                        // malformed SC_ part makes the constructor throw instead of falling back
                        // to NONE.
                        ScanCode = new ScanCode(int.Parse(scString));
                    }
                    else if (Enum.TryParse(actualKey, out VirtualKey activationKey))
                    {
                        ActivationKey = activationKey;
                    }
                    else
                    {
                        // A key name that is not a VirtualKey member falls back to NONE instead of
                        // throwing.
                        ActivationKey = VirtualKey.NONE;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the shortcut from a pressed button: the button becomes ActivationKey and each
        /// modifier flag is read from the token's modifier mask.
        /// </summary>
        public ShortcutData(ButtonInputToken button)
        {
            ActivationKey = button.Button;
            // A modifier flag is dropped when the activation key is itself that modifier, so
            // pressing Ctrl alone gives ActivationKey Ctrl with IsCtrlKeyIncluded false rather
            // than Ctrl+Ctrl.
            IsCtrlKeyIncluded = !Keyboard.KeyboardModifiers.IsControlKey(ActivationKey) &&
                                (button.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            IsShiftKeyIncluded = !Keyboard.KeyboardModifiers.IsShiftKey(ActivationKey) &&
                                 (button.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            IsAltKeyIncluded = !Keyboard.KeyboardModifiers.IsAltKey(ActivationKey) &&
                               (button.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
            IsWinKeyIncluded = !(ActivationKey == VirtualKey.LEFT_WINDOWS || ActivationKey == VirtualKey.RIGHT_WINDOWS) &&
                               ((button.Modifiers & ModifierKeys.Windows) == ModifierKeys.Windows);

            // Only keyboard tokens for non-modifier keys other than APP record a scan code; in all
            // other cases ScanCode stays null and Serialize and CreateTrigger use the virtual key.
            if (button is KeyboardInputToken keyboardInputToken && !Keyboard.KeyboardModifiers.IsModifierKey(ActivationKey) && ActivationKey != VirtualKey.APP)
            {
                ScanCode = keyboardInputToken.ScanCode;
                IsExtendedKey = keyboardInputToken.IsExtendedKey;
            }
        }

        /// <summary>
        /// Produces text the string constructor reads back; for example, Ctrl and Alt with
        /// ActivationKey NONE and no scan code give "CTRL+ALT+NONE".
        /// </summary>
        public string Serialize()
        {
            string formattedString = "";

            if (IsCtrlKeyIncluded)
            {
                formattedString += "CTRL+";
            }

            if (IsShiftKeyIncluded)
            {
                formattedString += "SHIFT+";
            }

            if (IsAltKeyIncluded)
            {
                formattedString += "ALT+";
            }

            if (IsWinKeyIncluded)
            {
                formattedString += "WIN+";
            }

            // A scan code takes priority over ActivationKey, as in CreateTrigger, so a token-built
            // shortcut for an ordinary key is written in its SC_ form.
            if (ScanCode != null)
            {
                formattedString += SerializedScanCode(ScanCode.Value);
            }
            else
            {
                formattedString += ActivationKey.ToString();
            }

            return formattedString;
        }

        private string SerializedScanCode(ScanCode value)
        {
            // The "_EX" suffix is what the parsing constructor strips off to restore
            // IsExtendedKey.
            var result = "SC_" + value;
            if (IsExtendedKey)
            {
                result += "_EX";
            }

            return result;
        }

        /// <summary>
        /// Returns the generic, left and right variants of each included Ctrl, Shift and Alt
        /// modifier; the Win flag adds nothing, and with no modifiers the set is empty.
        /// </summary>
        public ISet<VirtualKey> GetModifiersAsVirtualKeys()
        {
            var set = new HashSet<VirtualKey>();
            if (IsCtrlKeyIncluded)
            {
                set.Add(VirtualKey.CTRL);
                set.Add(VirtualKey.RIGHT_CTRL);
                set.Add(VirtualKey.LEFT_CTRL);
            }

            if (IsShiftKeyIncluded)
            {
                set.Add(VirtualKey.SHIFT);
                set.Add(VirtualKey.RIGHT_SHIFT);
                set.Add(VirtualKey.LEFT_SHIFT);
            }

            if (IsAltKeyIncluded)
            {
                set.Add(VirtualKey.ALT);
                set.Add(VirtualKey.RIGHT_ALT);
                set.Add(VirtualKey.LEFT_ALT);
            }
            return set;
        }

        /// <summary>
        /// Chooses a ScanCodeTrigger when a scan code is known and otherwise a VirtualKeyTrigger on
        /// ActivationKey, then sets the modifier mask from the four flags.
        /// </summary>
        public KeyInputTriggerBase CreateTrigger(ButtonState buttonState)
        {
            KeyInputTriggerBase newShortcut;
            if (ScanCode != null)
            {
                newShortcut = new ScanCodeTrigger(ScanCode.Value, buttonState);
            }
            else
            {
                newShortcut = new VirtualKeyTrigger(new CompositeVirtualKey(ActivationKey), buttonState);
            }

            newShortcut.TriggerKeyModifiers = GetModifiers();
            return newShortcut;
        }

        public ModifierKeys GetModifiers()
        {
            return VirtualKeyExtensions.GetModifiers(IsCtrlKeyIncluded, IsShiftKeyIncluded, IsAltKeyIncluded, IsWinKeyIncluded);
        }

        /// <summary>
        /// This data can be used to indicate if the Ctrl button is an important part of the shortcut.
        /// </summary>
        public bool IsCtrlKeyIncluded { get; private set; }

        /// <summary>
        /// This data can be used to indicate if the Shift button is an important part of the shortcut.
        /// </summary>
        public bool IsShiftKeyIncluded { get; private set; }

        /// <summary>
        /// This data can be used to indicate if the Alt button is an important part of the shortcut.
        /// </summary>
        public bool IsAltKeyIncluded { get; private set; }

        /// <summary>
        /// This data can be used to indicate if the Win button is an important part of the shortcut.
        /// </summary>
        public bool IsWinKeyIncluded { get; private set; }

        /// <summary>
        /// This data can be used to indicate which key is part of the shortcut.
        /// </summary>
        public VirtualKey ActivationKey { get; private set; }

        /// <summary>
        /// Set only by the SC_ form of the string constructor or by a keyboard token for a
        /// non-modifier key; when non-null it replaces ActivationKey in Serialize and
        /// CreateTrigger.
        /// </summary>
        public ScanCode? ScanCode { get; private set; }
        /// <summary>
        /// Used only alongside ScanCode, where it is written as the "_EX" suffix.
        /// </summary>
        public bool IsExtendedKey { get; private set; }
    }
}
