/*
 * Turns a predefined action into simulated keystrokes through the injected keyboard, or into a
 * started process, and reports whether that worked. The shortcut overload unwraps the action and
 * hands it to the action overload. That overload walks an if/else chain comparing the action with
 * each known PredefinedAction and runs only the first match. Key combinations follow one pattern:
 * press the modifier, click the main key, then release the modifier, so the modifier is held while
 * the key is clicked. An action that matches no branch, or one of the caught exceptions, yields
 * false.
 */
namespace ZalreRia.SharedComponents.Shortcuts.Executers.Predefined
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Input;
    using IO.Keyboard;
    using Extensions;
    using OS;
    using Shortcuts.Predefined;

    public class PredefinedShortcutExecuter : IPredefinedShortcutExecuter
    {
        #region Fields

        /// <summary>
        /// Receives every PressKey, ClickKey and ReleaseKey call this class makes. The constructor
        /// stores it without a null check, so a null keyboard only surfaces when a key-based action
        /// runs.
        /// </summary>
        private readonly IKeyboard _keyboard;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="PredefinedShortcutExecuter"/>.
        /// </summary>
        /// <param name="keyboard">The keyboard.</param>
        public PredefinedShortcutExecuter(IKeyboard keyboard)
        {
            _keyboard = keyboard;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the specified <paramref name="shortcut"/>.
        /// </summary>
        /// <param name="shortcut">The shortcut to execute.</param>
        /// <returns>True if the <paramref name="shortcut"/> was executed successfully, otherwise False.</returns>
        public bool Execute(PredefinedShortcut shortcut)
        {
            // A null shortcut returns false before its action is read.
            if (shortcut == null)
            {
                return false;
            }

            // Delegates to the virtual overload, so a subclass that overrides it also changes this
            // path.
            return Execute(shortcut.Action);
        }

        /// <summary>
        /// Executes the specified <paramref name="action"/>.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        /// <returns>True if the <paramref name="action"/> was executed successfully, otherwise False.</returns>
        public virtual bool Execute(IPredefinedAction action)
        {
            // Starts true and is cleared only by the final else or by a caught exception. Results
            // of the keyboard calls are not inspected, so true means the branch ran without
            // throwing one of the listed exceptions.
            var success = true;

            try
            {
                // Branches are tested in order with action.Equals, so matching depends on the
                // IPredefinedAction equality and the first equal branch wins.
                if (action.Equals(PredefinedAction.AppSwitcher))
                {
                    if (Environment.OSVersion.IsWindows7())
                    {
                        // When using ALT+TAB to bring up the appswitcher 
                        // in Windows 7 the keyboard states of ALT and CTRL
                        // must have been set at least one time in .Net for
                        // the selection to not be inverted.
                        // Until a better solution is available
                        // we use a workaround that executes a dummy ALT+TAB-sequence
                        // before the actual ALT+TAB-sequence.
                        Windows7AltTabInversionBugFix.PerformWindows7AltTabInversionBugFix();
                    }

                    // Alt is pressed before Ctrl and released after it, so both are held while Tab
                    // is clicked. Ctrl+Alt+Tab opens the switcher so that it stays on screen after
                    // the keys are released.
                    _keyboard.PressKey(Key.LeftAlt);
                    _keyboard.PressKey(Key.LeftCtrl);
                    _keyboard.ClickKey(Key.Tab);
                    _keyboard.ReleaseKey(Key.LeftCtrl);
                    _keyboard.ReleaseKey(Key.LeftAlt);
                }
                else if (action.Equals(PredefinedAction.Browser))
                {
                    // Process.Start may return null when no new process is created. The using
                    // block accepts that, and it disposes any returned Process at once without
                    // waiting for it.
                    using (Process.Start("www.google.com"))
                    {
                    }
                }
                else if (action.Equals(PredefinedAction.ShowDesktop))
                {
                    _keyboard.PressKey(Key.LWin);
                    _keyboard.ClickKey(Key.D);
                    _keyboard.ReleaseKey(Key.LWin);
                }
                else if (action.Equals(PredefinedAction.Charms))
                {
                    _keyboard.PressKey(Key.LWin);
                    _keyboard.ClickKey(Key.C);
                    _keyboard.ReleaseKey(Key.LWin);
                }
                else if (action.Equals(PredefinedAction.Search))
                {
                    _keyboard.PressKey(Key.LWin);

                    // When IsWindows7 is true, F is clicked. When any of IsWindows80, IsWindows81
                    // or IsWindows10 is true, S is clicked. Otherwise no key is clicked, and LWin
                    // is only pressed and released.
                    if (Environment.OSVersion.IsWindows7())
                    {
                        _keyboard.ClickKey(Key.F);
                    }
                    else if (Environment.OSVersion.IsWindows80() || Environment.OSVersion.IsWindows81() || Environment.OSVersion.IsWindows10())
                    {
                        _keyboard.ClickKey(Key.S);
                    }

                    _keyboard.ReleaseKey(Key.LWin);
                }
                else if (action.Equals(PredefinedAction.Copy))
                {
                    _keyboard.PressKey(Key.LeftCtrl);
                    _keyboard.ClickKey(Key.C);
                    _keyboard.ReleaseKey(Key.LeftCtrl);
                }
                else if (action.Equals(PredefinedAction.Cut))
                {
                    _keyboard.PressKey(Key.LeftCtrl);
                    _keyboard.ClickKey(Key.X);
                    _keyboard.ReleaseKey(Key.LeftCtrl);
                }
                else if (action.Equals(PredefinedAction.Paste))
                {
                    _keyboard.PressKey(Key.LeftCtrl);
                    _keyboard.ClickKey(Key.V);
                    _keyboard.ReleaseKey(Key.LeftCtrl);
                }
                else if (action.Equals(PredefinedAction.Print))
                {
                    _keyboard.PressKey(Key.LeftCtrl);
                    _keyboard.ClickKey(Key.P);
                    _keyboard.ReleaseKey(Key.LeftCtrl);
                }
                else if (action.Equals(PredefinedAction.Mute))
                {
                    // Media keys are clicked on their own, with no modifier held.
                    _keyboard.ClickKey(Key.VolumeMute);
                }
                else if (action.Equals(PredefinedAction.VolumeUp))
                {
                    _keyboard.ClickKey(Key.VolumeUp);
                }
                else if (action.Equals(PredefinedAction.VolumeDown))
                {
                    _keyboard.ClickKey(Key.VolumeDown);
                }
                else if (action.Equals(PredefinedAction.WindowsStartButton))
                {
                    _keyboard.ClickKey(Key.LWin);
                }
                else if (action.Equals(PredefinedAction.Back))
                {
                    _keyboard.ClickKey(Key.BrowserBack);
                }
                else if (action.Equals(PredefinedAction.Forward))
                {
                    _keyboard.ClickKey(Key.BrowserForward);
                }
                else if (action.Equals(PredefinedAction.Undo))
                {
                    _keyboard.PressKey(Key.LeftCtrl);
                    _keyboard.ClickKey(Key.Z);
                    _keyboard.ReleaseKey(Key.LeftCtrl);
                }
                else if (action.Equals(PredefinedAction.MinimizeWindow))
                {
                    _keyboard.PressKey(Key.LWin);
                    _keyboard.ClickKey(Key.Down);
                    _keyboard.ReleaseKey(Key.LWin);
                }
                else if (action.Equals(PredefinedAction.MaximizeWindow))
                {
                    _keyboard.PressKey(Key.LWin);
                    _keyboard.ClickKey(Key.Up);
                    _keyboard.ReleaseKey(Key.LWin);
                }
                else if (action.Equals(PredefinedAction.CloseWindow))
                {
                    _keyboard.PressKey(Key.LeftAlt);
                    _keyboard.ClickKey(Key.F4);
                    _keyboard.ReleaseKey(Key.LeftAlt);
                }
                else if (action.Equals(PredefinedAction.LaunchSpeechRecognition))
                {
                    // The executable path is the Windows folder joined with a fixed relative path,
                    // started with the -SpeechUX argument. If the file is absent, Process.Start
                    // throws, and the catch blocks below turn that into false.
                    using (Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"Speech\Common\sapisvr.exe"), "-SpeechUX"))
                    {
                    }
                }
                else if (action.Equals(PredefinedAction.Cortana))
                {
                    _keyboard.PressKey(Key.LWin);
                    _keyboard.ClickKey(Key.Q);
                    _keyboard.ReleaseKey(Key.LWin);
                }
                else if (action.Equals(PredefinedAction.ActionCenter))
                {
                    _keyboard.PressKey(Key.LWin);
                    _keyboard.ClickKey(Key.A);
                    _keyboard.ReleaseKey(Key.LWin);
                }
                else if (action.Equals(PredefinedAction.TaskView))
                {
                    _keyboard.PressKey(Key.LWin);
                    _keyboard.ClickKey(Key.Tab);
                    _keyboard.ReleaseKey(Key.LWin);
                }
                else
                {
                    // An action equal to none of the branches sends no input and starts no
                    // process.
                    success = false;
                }
            }
            catch (ArgumentException)
            {
                // Only these five exception types become false. Any other exception from the
                // keyboard, the OS-version checks or the Windows 7 pre-step propagates to the
                // caller.
                success = false;
            }
            catch (PlatformNotSupportedException)
            {
                success = false;
            }
            catch (InvalidOperationException)
            {
                success = false;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                success = false;
            }
            catch (FileNotFoundException)
            {
                success = false;
            }
            return success;
        }

        #endregion
    }
}
