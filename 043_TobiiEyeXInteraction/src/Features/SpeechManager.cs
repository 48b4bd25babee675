/*
 * Listens on the default audio device with a System.Speech recognizer whose grammar holds the
 * comma-separated command phrases from user settings plus two fixed phrases. Each recognized
 * phrase becomes an action: opening the app switcher on the dispatcher, sending an action command,
 * or injecting Windows-key keystrokes. Recognition runs only while the component is running and
 * presence is validly Present. Presence changes and cancelled recognitions both call
 * UpdateRunningState to start or stop it. Results under the configured confidence are dropped, and
 * the engine is static, created on the first run.
 */
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.Injection;
using Tobii.Common.Logging;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Modules.AppSwitcher;
using Tobii.EyeX.Interaction.Settings.Configuration;
using System.Linq;
using System.Speech.Recognition;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Tobii.EyeX.Interaction.Features
{
    public class SpeechManager : RunnableBase
    {
        public SpeechManager(
            IUserSettings userSettings,
            AppSwitcherModule appSwitcher,
            IInputInjector inputInjector,
            PresenceManager presenceManager,
            Dispatcher dispatcher,
            ICommandSender commandSender)
        {
            // Builds the phrase tables once; settings changes made later are not picked up by this
            // instance.
            var speech = userSettings.Speech;
            _appSwitcher = appSwitcher;
            _inputInjector = inputInjector;
            _presenceManager = presenceManager;
            _dispatcher = dispatcher;
            _commandSender = commandSender;

            // The keys here must match the lookups in OnSpeechCommandInvoked, or that command can
            // never fire.
            _commandWords["Expose"] = ToWordArray(speech.ExposeCommandWords);
            _commandWords["DirectClick"] = ToWordArray(speech.GazeSelectCommandWords);
            _commandWords["PanStep"] = ToWordArray(speech.GazePanCommandWords);
            _commandWords["HandsOff"] = ToWordArray(speech.GazeAutoPanCommandWords);
            _commandWords["ZoomIn"] = ToWordArray(speech.ZoomInCommandWords);
            _commandWords["ZoomOut"] = ToWordArray(speech.ZoomOutCommandWords);
            _commandWords["HighlightOn"] = ToWordArray(speech.HighlightOnCommandWords);
            _commandWords["HighlightOff"] = ToWordArray(speech.HighlightOffCommandWords);
            _commandWords["GotoStart"] = ToWordArray("Go to start");
            _commandWords["GotoDesktop"] = ToWordArray("Go to desktop");
            // Flattens every phrase of every command into the grammar's choice list; a phrase
            // listed under two commands triggers whichever comes first in the if-chain.
            _commands = _commandWords.SelectMany(x => x.Value).ToArray();
            // The setting is a percentage: for example, 70 becomes 0.70, which is compared with
            // Result.Confidence in SRE_SpeechRecognized.
            _confidenceLevel = speech.SpeechConfidence / 100.0;
        }

        protected override void OnRun()
        {
            // _sre is static, so only the first run of any instance creates and configures it,
            // using that instance's grammar.
            if (_sre == null)
            {
                Init();
            }

            _presenceManager.Changed += OnIsPresentChanged;
            // Subscribed before UpdateRunningState, so a cancellation completing from here on
            // restarts recognition if conditions allow.
            _sre.RecognizeCompleted += SRE_RecognizeCompleted;
            UpdateRunningState();
        }

        protected override void OnHalt()
        {
            _presenceManager.Changed -= OnIsPresentChanged;
            _sre.RecognizeCompleted -= SRE_RecognizeCompleted;
            // The completion handler is removed before cancelling, so the resulting cancelled
            // completion does not restart recognition.
            _sre.RecognizeAsyncCancel();
        }

        private void UpdateRunningState()
        {
            // Multiple mode keeps recognizing after each phrase instead of stopping after the
            // first.
            if (IsRunning && _presenceManager.CurrentValue.IsValid && _presenceManager.CurrentValue.Value == UserPresence.Present)
            {
                try
                {
                    _sre.RecognizeAsync(RecognizeMode.Multiple);
                }
                catch (InvalidOperationException)
                {
                    // Already recognizing, or a cancel is pending; RecognizeCompleted re-evaluates.
                }
            }
            else
            {
                // Cancelling when idle or absent also covers the case where the component has been
                // halted.
                _sre.RecognizeAsyncCancel();
            }
        }

        private void OnIsPresentChanged(object sender, EngineStateValue<UserPresence> engineStateValue)
        {
            UpdateRunningState();
        }

        private void SRE_RecognizeCompleted(object sender, RecognizeCompletedEventArgs e)
        {
            // Only cancellations re-evaluate. Example: presence returns while a cancel is pending,
            // so RecognizeAsync throws and the exception is caught; the cancelled completion then
            // lands here and starts recognition.
            if (e.Cancelled)
            {
                UpdateRunningState();
            }
        }

        private string[] ToWordArray(string words)
        {
            // For example, "zoom,,in" gives ["zoom", "in"]; spaces are not trimmed, so "zoom, in"
            // yields " in" with a leading space.
            return words.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }

        private void Init()
        {
            this.LogInfo("Initializing SpeechRecognitionEngine.");
            // Requests an English-culture recognizer regardless of system language.
            _sre = new SpeechRecognitionEngine(new CultureInfo("en"));
            // A 50 ms ambiguous end-silence timeout makes the engine finalize an ambiguous match
            // quickly after speech stops.
            _sre.EndSilenceTimeoutAmbiguous = new TimeSpan(0, 0, 0, 0, 50);
            _sre.SpeechRecognized += SRE_SpeechRecognized;
            _sre.AudioSignalProblemOccurred += SRE_AudioSignalProblemOccurred;
            
            // The grammar accepts exactly one of the listed phrases per utterance, and its culture
            // is matched to the recognizer.
            var gb = new GrammarBuilder(new Choices(_commands));
            gb.Culture = _sre.RecognizerInfo.Culture;
            
            _grammar = new Grammar(gb);
            _sre.LoadGrammar(_grammar);
            _grammar.Enabled = true;

            _sre.SetInputToDefaultAudioDevice();
        }

        /// <summary>
        /// Tests commands in a fixed order and runs only the first match; async void, so exceptions
        /// from the awaited calls are not returned to the event handler.
        /// </summary>
        private async void OnSpeechCommandInvoked(string command)
        {
            if (ContainsWord(_commandWords["Expose"], command))
            {
                // The switcher is opened through the dispatcher, so it runs on that dispatcher's
                // thread rather than the recognizer's.
                await _dispatcher.InvokeAsync(() => _appSwitcher.Open(true));
            }
            else if (ContainsWord(_commandWords["DirectClick"], command))
            {
                await _commandSender.SendActionCommandAsync(ActionType.Click);
            }
            else if (ContainsWord(_commandWords["PanStep"], command))
            {
                await _commandSender.SendActionCommandAsync(ActionType.PanToLeadPoint);
            }
            else if (ContainsWord(_commandWords["HandsOff"], command))
            {
                await _commandSender.SendActionCommandAsync(ActionType.ToggleAutoPan);
            }
            else if (ContainsWord(_commandWords["ZoomIn"], command))
            {
                await _commandSender.SendActionCommandAsync(ActionType.GazeAwareZoomIn);
            }
            else if (ContainsWord(_commandWords["ZoomOut"], command))
            {
                await _commandSender.SendActionCommandAsync(ActionType.GazeAwareZoomOut);
            }
            else if (ContainsWord(_commandWords["HighlightOn"], command))
            {
                await _commandSender.SendActionCommandAsync(ActionType.HighlightEnable);
            }
            else if (ContainsWord(_commandWords["HighlightOff"], command))
            {
                await _commandSender.SendActionCommandAsync(ActionType.HighlightDisable);
            }
            else if (ContainsWord(_commandWords["GotoStart"], command))
            {
                // A lone press and release of the left Windows key.
                var data = new InjectionDataSeries();
                data.Append(new KeyboardInjectionData(VirtualKey.LeftWindows, ButtonState.Pressed));
                data.Append(new KeyboardInjectionData(VirtualKey.LeftWindows, ButtonState.Released));
                _inputInjector.InjectInputDataSeries(data);
            }
            else if (ContainsWord(_commandWords["GotoDesktop"], command))
            {
                // A Windows+D chord: Windows is held while D is pressed and released, then Windows
                // is released last.
                var data = new InjectionDataSeries();
                data.Append(new KeyboardInjectionData(VirtualKey.LeftWindows, ButtonState.Pressed));
                data.Append(new KeyboardInjectionData(VirtualKey.D, ButtonState.Pressed));
                data.Append(new KeyboardInjectionData(VirtualKey.D, ButtonState.Released));
                data.Append(new KeyboardInjectionData(VirtualKey.LeftWindows, ButtonState.Released));
                _inputInjector.InjectInputDataSeries(data);
            }
        }

        private bool ContainsWord(IEnumerable<string> words, string word)
        {
            // Ordinal case-insensitive, so "Zoom In" matches a configured "zoom in" exactly apart
            // from case.
            return words.Any(x => x.Equals(word, StringComparison.OrdinalIgnoreCase));
        }

        private void SRE_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            this.LogInfo(@"""" + e.Result.Text + @""" recognized with confidence " + e.Result.Confidence + ".");

            // The confidence check runs before the grammar check, so low-confidence results are
            // logged and dropped even for this grammar.
            if (e.Result.Confidence < _confidenceLevel)
            {
                this.LogInfo("Confidence too low, rejecting speech.");
                return;
            }

            // Only results from this grammar become commands.
            if (e.Result.Grammar == _grammar)
            {
                OnSpeechCommandInvoked(e.Result.Text);
            }
        }

        private void SRE_AudioSignalProblemOccurred(object sender, AudioSignalProblemOccurredEventArgs e)
        {
            this.LogInfo("Audio problem: " + e.AudioSignalProblem);
        }

        /// <summary>
        /// Command key to its accepted phrases; filled in the constructor and read-only afterwards.
        /// </summary>
        private readonly Dictionary<string, string[]> _commandWords = new Dictionary<string, string[]>();
        private readonly string[] _commands;
        private readonly AppSwitcherModule _appSwitcher;
        private readonly IInputInjector _inputInjector;
        private readonly PresenceManager _presenceManager;
        private readonly Dispatcher _dispatcher;
        private readonly ICommandSender _commandSender;
        private readonly double _confidenceLevel;

        /// <summary>
        /// Static, so every SpeechManager shares one engine and one microphone input.
        /// </summary>
        private static System.Speech.Recognition.SpeechRecognitionEngine _sre;
        private System.Speech.Recognition.Grammar _grammar;
    }

}
