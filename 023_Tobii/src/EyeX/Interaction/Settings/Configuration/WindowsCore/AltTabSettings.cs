using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Configuration settings for the AltTab feature of the
    /// AppSwitcher module.
    /// </summary>
    public class AltTabSettings : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// Has no constraints of its own, so it is gated through the AppSwitcher that owns it.
        /// </summary>
        public AltTabSettings(SettingsRoot settingsRoot) : base(settingsRoot) { }


        /// <summary>
        /// Gets or sets a value indicating whether the AltTab feature is running when the
        /// AppSwitcher module is active.
        /// </summary>
        [Setting("True",
            SecondaryKey = "_windows_alttab_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                           nameof(Enabled));
            }
        }

        /// <summary>
        /// Gets or sets the time for when AltTab resumes automatic switching after user
        /// explicitly sets new focus using the mouse. Automatic switching is stopped when
        /// focus is set by explicit user action.
        /// </summary>
        [Setting("1500")]
        public int ResumeChangeFocusTime
        {
            // Int32.Parse throws on an empty or non-numeric stored value, and it parses in the
            // current culture.
            get { return Int32.Parse(GetPropertyValue(nameof(ResumeChangeFocusTime))); }
            // The value is in milliseconds; the default of 1500 resumes automatic switching 1.5 s
            // after a mouse-driven focus change.
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(ResumeChangeFocusTime));
            }
        }

        /// <summary>
        /// Gets or sets the delay before AltTab starts observing gaze.
        /// <value>
        /// Delay time in milliseconds. Delay between AltTab window appearing and starting to observe gaze.
        /// </value>
        /// </summary>
        [Setting("25")]
        public int DelayTime
        {
            // With the defaults, gaze is watched from 25 ms after the window appears, and a switch
            // happens after another 300 ms of gaze, about 325 ms in total.
            get { return Int32.Parse(GetPropertyValue(nameof(DelayTime))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(DelayTime));
            }
        }

        /// <summary>
        /// Gets or sets the time for when gazing is observed for switching focus to AltTab windows.
        /// <value>
        /// Delay time in milliseconds. Gazing must be observed on AltTab window for this length of time before triggering a switch of focus.
        /// </value>
        /// </summary>
        [Setting("300")]
        public int GazeStartDelayTime
        {
            get { return Int32.Parse(GetPropertyValue(nameof(GazeStartDelayTime))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(GazeStartDelayTime));
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the AltTab feature should mark windows
        /// belonging to the same process as focused   . This mimics the built-in Windows behavior.
        /// </summary>
        [Setting("True")]
        public bool WindowsHighlightsEnabled
        {
            // Setters take no action beyond storing the value, so consumers must read it again to
            // pick up a change.
            get { return Convert.ToBoolean(GetPropertyValue(nameof(WindowsHighlightsEnabled))); }
            set {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), nameof(WindowsHighlightsEnabled));
            }
        }
    }
}
