/*
 * Groups touchpad options. The constructor builds five child settings objects around the same
 * UserSettings instance, so this object and every child read and write one shared store. Flags
 * directly on this class are parsed from stored text with Convert.ToBoolean. Three of them have no
 * setter here, so they change only through the store itself. DisableAllFeatures turns off a fixed
 * subset of features through the setters of the children and of this class.
 */
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    /// <summary>
    /// TouchpadSettings
    /// </summary>
    public class TouchpadSettings : PropertyChangedBase
    {
        private readonly UserSettings _userSettings;

        public TouchpadSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
            // Passing the same instance to each child keeps their reads consistent with this
            // object's. The child references are set once here and cannot be replaced from
            // outside, since their setters are private.
            TouchClick = new TouchClickSettings(userSettings);
            TwoFingerScroll = new TwoFingerScrollSettings(userSettings);
            MoveWindow = new MoveWindowSettings(userSettings);
            GazeScroll = new GazeScrollSettings(userSettings);
            TouchpadPinch = new TouchpadPinchSettings(userSettings);
        }

        /// <summary>
        /// The touch click settings.
        /// </summary>
        public TouchClickSettings TouchClick { get; private set; }

        /// <summary>
        /// The two finger scroll settings.
        /// </summary>
        public TwoFingerScrollSettings TwoFingerScroll { get; private set; }

        /// <summary>
        /// The move window settings.
        /// </summary>
        public MoveWindowSettings MoveWindow { get; private set; }

        /// <summary>
        /// The gaze scroll settings.
        /// </summary>
        public GazeScrollSettings GazeScroll { get; private set; }

        /// <summary>
        /// The touchpad pinch settings.
        /// </summary>
        public TouchpadPinchSettings TouchpadPinch { get; private set; }

        /// <summary>
        /// Read-only here: with no setter, the value comes only from the stored text.
        /// Convert.ToBoolean returns false for null and throws FormatException for text other than
        /// True or False.
        /// </summary>
        [Setting("True")]
        public bool MultiFingerReportEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.MultiFingerReportEnabled)); }
        }

        [Setting("False")]
        public bool InjectPinchEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.InjectPinchEnabled)); }
        }

        [Setting("False")]
        public bool TwoFingerTapScrollEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.TwoFingerTapScrollEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.Touchpad.TwoFingerTapScrollEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("True")]
        public bool DragOpenHubEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.DragOpenHubEnabled)); }
        }

        [Setting("False")]
        public bool WarpOnDragEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.WarpOnDragEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.Touchpad.WarpOnDragEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Sets four flags to false in turn, and each write goes straight to the store.
        /// TwoFingerScroll, MoveWindow, TwoFingerTapScrollEnabled and the read-only flags are not
        /// touched.
        /// </summary>
        public void DisableAllFeatures()
        {
            TouchClick.TouchClickEnabled = false;
            GazeScroll.GazeScrollEnabled = false;
            TouchpadPinch.TouchpadPinchEnabled = false;
            WarpOnDragEnabled = false;
        }
    }
}
