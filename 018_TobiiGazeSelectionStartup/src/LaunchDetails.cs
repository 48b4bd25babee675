/*
 * Turns command-line arguments into the keyboard, shortcut, taskbar and language flags that
 * SingleInstanceApplicationContext hands to App, both at first launch and on every forwarded call.
 * Parse sets the four presence flags at once. It then reads values only for options that are
 * present: the dock side, the close-on-enter flag (only when the keyboard is shown) and the
 * language. Option matching and value lookup come from the inherited ArgumentsContain and
 * GetArgumentValue.
 */
using System;
using System.Collections.Generic;
using Tobii.GazeSelection.Common;
using Tobii.GazeSelection.Common.InputArgument;

namespace Tobii.GazeSelection.Startup
{
    public class LaunchDetails : InputArgumentsParser
    {
        // Each option must have only one value, in order to avoid complexity
        private const string CloseKeyboardOnEnterClickOption = "CLOSEONENTERCLICK";
        private const string TopKeyboardDockSideOption = "TOP";
        private const string BottomKeyboardDockSideOption = "BOTTOM";

        private static readonly string[] ShowKeyboardArgs = new[] { "-showkeyboard" };
        private static readonly string[] HideKeyboardArgs = new[] { "-hidekeyboard" };
        private static readonly string[] KeyboardDockSideArgs = new[] { "-d", "-dock" };
        private static readonly string[] ShortcutsArgs = new[] { "-shortcuts" };
        private static readonly string[] DoNotShowTaskbarArgs = new[] { "-h", "-hide" };
        public bool ShowKeyboard { get; private set; }
        public string Language { get; private set; }
        public bool HideKeyboard { get; private set; }
        public KeyboardDockSide KeyboardDockSide { get; private set; }
        public bool CloseKeyboardOnEnterClick { get; private set; }
        public bool ShowShortcuts { get; private set; }
        public bool DoNotShowTaskbar { get; private set; }

        public static LaunchDetails Parse(string[] args)
        {
            var details = new LaunchDetails
            {
                ShowKeyboard = ArgumentsContain(args, ShowKeyboardArgs),
                ShowShortcuts = ArgumentsContain(args, ShortcutsArgs),
                HideKeyboard = ArgumentsContain(args, HideKeyboardArgs),
                DoNotShowTaskbar = ArgumentsContain(args, DoNotShowTaskbarArgs)
            };
            if (ArgumentsContain(args, KeyboardDockSideArgs))
            {
                details.KeyboardDockSide = ParseKeyboardDockside(args);
            }
            // Skipped unless the keyboard is shown, so the close-on-enter flag stays false for
            // every other launch.
            if (details.ShowKeyboard)
            {
                details.CloseKeyboardOnEnterClick = ParseCloseKeyboardOnEnterClick(args);
            }
            // Language stays null when the option is absent.
            if (ArgumentsContain(args, GlobalCommandLineOptions.LanguageOptions))
            {
                details.Language = GetArgumentValue(args, GlobalCommandLineOptions.LanguageOptions);
            }
            return details;
        }

        /// <summary>
        /// Upper-cases the dock option's value and maps TOP or BOTTOM to the enum, so "-dock
        /// bottom" gives Bottom; any other value, such as "left", stays NotSpecified.
        /// </summary>
        private static KeyboardDockSide ParseKeyboardDockside(IEnumerable<string> args)
        {
            var keyboardDockSide = KeyboardDockSide.NotSpecified;
            switch (GetArgumentValue(args, KeyboardDockSideArgs).ToUpperInvariant())
            {
                case TopKeyboardDockSideOption:
                    keyboardDockSide = KeyboardDockSide.Top;
                    break;
                case BottomKeyboardDockSideOption:
                    keyboardDockSide = KeyboardDockSide.Bottom;
                    break;
            }
            return keyboardDockSide;
        }

        /// <summary>
        /// True only when the value found for -showkeyboard upper-cases to CLOSEONENTERCLICK, so
        /// closeOnEnterClick matches as well; the flag rides on the same option rather than a
        /// separate one.
        /// </summary>
        private static bool ParseCloseKeyboardOnEnterClick(IEnumerable<string> args)
        {
            return GetArgumentValue(args, ShowKeyboardArgs).ToUpperInvariant()
                    .Equals(CloseKeyboardOnEnterClickOption);
        }
    }
}
