/*
 * Decides once, from the profile-name state, whether to launch an introduction executable. If a
 * valid, non-empty profile name already exists, it clears the persistent ShouldLaunchTutorial flag
 * and stops. If the name is empty, it waits for a profile to be created, then starts the
 * executable beside the entry assembly. About a second after that process exits, it starts the hub
 * executable beside this assembly. Initialize starts the flow, and each handler unsubscribes
 * itself, so each stage runs at most once.
 */
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction
{
    public class EyeXInteractionTutorialLauncher
    {
        private readonly ProfileNameStateObserver _profileNameStateObserver;
        private readonly IUserSettings _userSettings;

        public EyeXInteractionTutorialLauncher(ProfileNameStateObserver profileNameStateObserver, IUserSettings userSettings)
        {
            _profileNameStateObserver = profileNameStateObserver;
            _userSettings = userSettings;
        }

        public void Initialize()
        {
            // A null or invalid value means no profile name has been reported yet, so the decision
            // waits for the first valid Changed value.
            if (_profileNameStateObserver.CurrentValue == null || !_profileNameStateObserver.CurrentValue.IsValid)
            {
                _profileNameStateObserver.Changed += ProfileNameStateObserverOnChanged;
            }
            else
            {
                HandleInitialProfileValue(_profileNameStateObserver.CurrentValue);
            }
        }

        /// <summary>
        /// Invalid or null values are skipped, so only the first valid value reaches
        /// HandleInitialProfileValue.
        /// </summary>
        private void ProfileNameStateObserverOnChanged(object sender, EngineStateValue<string> engineStateValue)
        {
            if (engineStateValue == null || !engineStateValue.IsValid)
            {
                return;
            }

            HandleInitialProfileValue(engineStateValue);
        }

        private void HandleInitialProfileValue(EngineStateValue<string> engineStateValue)
        {
            // Detaching here makes the initial decision happen once; on the direct path from
            // Initialize the handler was never attached, and removing it has no effect.
            _profileNameStateObserver.Changed -= ProfileNameStateObserverOnChanged;
            // A non-empty name means a profile already exists, so the tutorial is suppressed
            // permanently.
            if (!string.IsNullOrEmpty(engineStateValue.Value))
            {
                this.LogDebug("Rejected request to launch intro as there is already an existing profile " + engineStateValue.Value);
                _userSettings.PersistentSettings.ShouldLaunchTutorial = false;
            }
            else
            {
                // An empty name means there is no profile yet; the intro waits until a non-empty
                // name shows that one has been created.
                _profileNameStateObserver.Changed += HandleProfileCreated;
            }
        }

        private void HandleProfileCreated(object sender, EngineStateValue<string> engineStateValue)
        {
            // Keeps waiting through invalid or still-empty values, and reacts only to the first
            // real profile name.
            if (engineStateValue == null || !engineStateValue.IsValid || string.IsNullOrEmpty(engineStateValue.Value))
            {
                return;
            }

            this.LogDebug("Received request to launch intro after creating profile " + engineStateValue.Value);

            _profileNameStateObserver.Changed -= HandleProfileCreated;
            LaunchIntro();
        }

        private void LaunchIntro()
        {
            // Resolves the intro executable relative to the directory of the process's entry
            // assembly.
            var exePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), EyeXLandingExperienceName);

            var process = new System.Diagnostics.Process
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo { FileName = exePath },
                EnableRaisingEvents = true
            };

            // EnableRaisingEvents must be true for Exited to fire; after exit, the hub is opened
            // on a continuation 1000 ms later, off the exiting thread.
            process.Exited += (s, e) => System.Threading.Tasks.Task.Delay(System.TimeSpan.FromMilliseconds(1000.0)).ContinueWith(x => OpenHub());

            try
            {
                process.Start();

                this.LogDebug("Successfully launched intro.");
                // The flag is cleared only when Start did not throw; if Start fails, the catch
                // leaves the flag set.
                _userSettings.PersistentSettings.ShouldLaunchTutorial = false;
            }
            catch { }
        }

        private void OpenHub()
        {
            // Uses this class's own assembly directory, which can differ from the entry assembly
            // used for the intro.
            var currentDirectoryPath = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);

            if (currentDirectoryPath == null)
            {
                return;
            }

            var hubPath = System.IO.Path.Combine(currentDirectoryPath, HubFileName);

            // If the hub executable is absent, the method quietly does nothing.
            if (!System.IO.File.Exists(hubPath))
            {
                return;
            }

            try
            {
                System.Diagnostics.Process.Start(hubPath);
            }
            catch { }
        }

        private const string HubProcessName = "Tobii.EyeX.Interaction.Hub";
        /// <summary>
        /// Relative subfolder path, combined with the entry assembly directory in LaunchIntro.
        /// </summary>
        private const string EyeXLandingExperienceName = "EyeXLandingExperience\\EyeX_Landing_Experience.exe";
        private const string HubFileName = "Tobii.EyeX.Interaction.Hub.exe";
    }
}
