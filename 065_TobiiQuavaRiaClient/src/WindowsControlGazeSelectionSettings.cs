using System;
using System.Configuration;
using System.Runtime.Serialization;
using System.Windows;
using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Common.Data;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains client-specific settings for Gaze Selection server-side functions.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class WindowsControlGazeSelectionSettings : SettingsBase
    {
        /// <summary>
        /// Gets or sets the width of the Gaze Selection taskbar, in pixels.
        /// </summary>
        /// <value>
        /// The width of the Gaze Selection taskbar, in pixels.
        /// </value>
        /// <remarks>
        /// Minimum width is 10. If set to a lower number, minimum width will be used.
        /// </remarks>
        [DataMember]
        public int TaskbarWidth { get; set; }

        /// <summary>
        /// Gets or sets the Gaze Selection activation method.
        /// </summary>
        /// <value>
        /// The Gaze Selection activation method.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="GazeSelectionActivationMethod">Gaze Selection activation method</see> is,
        /// by default, <see cref="GazeSelectionActivationMethod.Switch"/>.
        /// </remarks>
        [DataMember]
        public GazeSelectionActivationMethod ActivationMethod { get; set; }

        /// <summary>
        /// Determines if gaze aware controls should zoom in on the point the user is looking at.
        /// </summary>
        [DataMember]
        public bool BypassZoom { get; set; }

        /// <summary>
        /// Gets or sets if a keyboard press on a specific key should trigger Gaze Selection.
        /// </summary>
        /// <value>
        /// <c>true</c> if a keyboard press on a specific key should trigger Gaze Selection; <c>false</c> otherwise.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="KeyboardSwitchTriggerEnabled">KeyboardSwitchTriggerEnabled</see> is, by default, false.
        /// </remarks>
        [DataMember]
        public bool KeyboardSwitchTriggerEnabled { get; set; }

        /// <summary>
        /// Gets or sets the key that, if enabled and pressed, triggers Gaze Selection.
        /// </summary>
        /// <value>
        /// The keyboard switch trigger key.
        /// </value>
        /// <remarks>
        /// The key is the same format as the Key members in Microsoft's Key enum.
        /// If the key cannot be parsed by Key.Parse(), a KeyNotFoundException will be thrown.
        /// The suggested <see cref="KeyboardSwitchTriggerKey">Gaze Selection activation method</see> is,
        /// by default <see cref="Key.Space"/>.
        /// </remarks>
        [DataMember]
        public string KeyboardSwitchTriggerKey { get; set; }

        /// <summary>
        /// Gets or sets value indicating whether to enable calibration using the Ctrl+Alt+C keyboard shortcut.
        /// </summary>
        /// <value>
        /// <c>true</c> if Ctrl+Alt+C keyboard shortcut should be enabled; <c>false</c> otherwise.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="EnableCalibrationKeyboardShortcut">EnableCalibrationKeyboardShortcut</see> is,
        /// by default, true.
        /// </remarks>
        [DataMember]
        public bool EnableCalibrationKeyboardShortcut { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable the listener for keyboard side switching events.
        /// </summary>
        /// <value>
        /// <c>true</c> to enable the keyboard switching shortcut; false to disable keyboard side switching events.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="EnableDockSideSwitchingShortcut">EnableDockSideSwitchingShortcut</see> is,
        /// by default, false.
        /// </remarks>
        [DataMember]
        public bool EnableDockSideSwitchingShortcut { get; set; }

        /// <summary>
        /// Gets or sets value indicating whether to enable the show/hide keyboard shortcut event listener.
        /// </summary>
        /// <value>
        /// <c>true</c> to enable the keyboard show/hide shortcut; false to disable the shortcut keys.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="EnableVisibilityShortcut">EnableVisibilityShortcut</see> is,
        /// by default, false.
        /// </remarks>
        [DataMember]
        public bool EnableVisibilityShortcut { get; set; }

        /// <summary>
        /// Gets or sets the standard scaling velocity.
        /// The scale velocity is the speed of which controls changes size when zooming.
        /// </summary>
        /// <value>
        /// The standard scaling velocity.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="StandardScalingVelocity">standard scaling velocity</see> is,
        /// by default, 30.0.
        /// </remarks>
        [DataMember]
        public double StandardScalingVelocity { get; set; }

        /// <summary>
        /// Gets or sets the high precision scaling velocity.
        /// The scale velocity is the speed of which controls changes size when zooming.
        /// </summary>
        /// <value>
        /// The high precision scaling velocity.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="HighPrecisionScalingVelocity">high precision scaling velocity</see> is,
        /// by default, 140.0.
        /// </remarks>
        [DataMember]
        public double HighPrecisionScalingVelocity { get; set; }

        /// <summary>
        /// Gets or sets timeout in milliseconds for when the <see cref="GazeSelectionDataServer.GazeSelectionClientServiceSpecificSettings.GazeSelectionPrecision"/>
        /// changes due to inactivity.
        /// </summary>
        /// <value>
        /// timeout in milliseconds for when the <see cref="GazeSelectionDataServer.GazeSelectionClientServiceSpecificSettings.GazeSelectionPrecision"/>
        /// changes due to inactivity.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="SwitchToZoomOnLowestPrecisionTimeoutInMilliseconds">timeout</see> is,
        /// by default, 10000 milliseconds.
        /// </remarks>
        [DataMember]
        public int SwitchToZoomOnLowestPrecisionTimeoutInMilliseconds { get; set; }

        /// <summary>
        /// Gets or sets the standard zoom duration in milliseconds.
        /// The zoom duration is the time it takes for the zoom function in Windows to perform a zoom.
        /// </summary>
        /// <value>
        /// The standard zoom duration in milliseconds.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="StandardZoomDurationInMilliseconds">standard zoom duration</see> is,
        /// by default, 700 milliseconds.
        /// </remarks>
        [DataMember]
        public int StandardZoomDurationInMilliseconds { get; set; }

        /// <summary>
        /// Gets or sets the high precision zoom duration in milliseconds.
        /// The zoom duration is the time it takes for the zoom function in Windows to perform a zoom.
        /// </summary>
        /// <value>
        /// The high precision zoom duration in milliseconds.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="HighPrecisionZoomDurationInMilliseconds">high precision zoom duration</see> is,
        /// by default, 1200 milliseconds.
        /// </remarks>
        [DataMember]
        public int HighPrecisionZoomDurationInMilliseconds { get; set; }
        
        /// <summary>
        /// How many milliseconds to wait before the first autoclick in a keyboard press when using ActivationMethod switch
        /// </summary>
        /// <value>The keyboard first activation timeout.</value>
        /// <remarks>
        /// The suggested <see cref="KeyboardFirstActivationTimeout">keyboardFirstActivationTimeout</see> is, by default, 1000 milliseconds.
        /// </remarks>
        [DataMember]
        public int KeyboardFirstActivationTimeout { get; set; }

        /// <summary>
        /// How many milliseconds to wait before the second autoclick in a keyboard press when using ActivationMethod switch.   
        /// </summary>
        /// <value>The keyboard second activation timeout.</value>
        /// <remarks>
        /// The suggested <see cref="KeyboardSecondActivationTimeout">keyboardSecondActivationTimeout</see> is, by default, 1000 milliseconds.
        /// </remarks>
        [DataMember]
        public int KeyboardSecondActivationTimeout { get; set; }

        /// <summary>
        /// Should the keyboard play a sound on press?
        /// </summary>
        /// <value><c>true</c> if keyboard sound should be enabled; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// The suggested <see cref="KeyboardSound">keyboard sound</see> is, by default, true
        /// </remarks>
        [DataMember]
        public bool KeyboardSound { get; set; }

        /// <summary>
        /// The keyboard layout file path.
        /// </summary>
        /// <value>The keyboard language file path.</value>
        /// <remarks>
        /// The suggested <see cref="KeyboardLanguageFilePath">keyboard language file path</see> is, by default, "".
        /// </remarks>
        [DataMember]
        public string KeyboardLanguageFilePath { get; set; }


        /// <summary>
        /// The taskbar dock side.
        /// </summary>
        /// <value>The taskbar dock side.</value>
        /// <remarks>
        /// The suggested <see cref="TaskbarDockSide">taskbar dock side</see> is, by default, <see cref="GazeSelectionTaskbarDockSide.Right"/>.
        /// </remarks>
        [DataMember]
        public GazeSelectionTaskbarDockSide TaskbarDockSide { get; set; }

        /// <summary>
        /// Determines whether the taskbar should restore the window to the focused
        /// before showing the keyboard or not
        /// </summary>
        /// <value><c>true</c> if revert to default task for switch; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool RevertToDefaultTaskForSwitch { get; set; }

        /// <summary>
        /// Is keyboard word prediction enabled or not.
        /// If it is enabled keyboard word predictions are presented.
        /// </summary>
        /// <value><c>true</c> if use word prediction is enabled; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool UseWordPrediction { get; set; }

        /// <summary>
        /// Gets or sets the size of the keyboard.
        /// </summary>
        /// <value>The size of the keyboard.</value>
        [DataMember]
        public GazeSelectionKeyboardSize KeyboardSize { get; set; }

        /// <summary>
        /// Gets or sets the keyboard dockside.
        /// </summary>
        /// <value>The keyboard dockside.</value>
        [DataMember]
        public GazeSelectionKeyboardDockSide KeyboardDockside { get; set; }

        /// <summary>
        /// Gets or sets the mouse cursor delay. The cursor will not be drawn until this
        /// number of milliseconds has passed. The purpose is to satisfy the active       
        /// hook for a potential MouseUp event that may be thrown from the mouse re-positioning. 
        /// </summary>
        /// <value>The global mouse click delay.</value>
        [DataMember]
        public Int32 GlobalMouseClickDelayMouseUp { get; set; }

        /// <summary>
        /// Initializes a new instance of <see cref="WindowsControlGazeSelectionSettings"/>.
        /// </summary>
        public WindowsControlGazeSelectionSettings()
            : this(new Common.Settings.WindowsControlGazeSelectionSettings())
        {
        }

        /// <summary>
        /// Converts a settings object retrieved from the server to a client type,
        /// copying over all the values to new memory address.
        /// </summary>
        /// <param name="serverType">Convert from this value by copying all values.</param>
        internal WindowsControlGazeSelectionSettings(Common.Settings.WindowsControlGazeSelectionSettings serverType)
        {
            // The server object is read field by field, so a null serverType throws
            // NullReferenceException on this first access, before any property is set. The public
            // parameterless constructor always passes a freshly created server object, so its
            // defaults become this client type's defaults.
            TaskbarWidth = serverType.TaskbarWidth;
            // Enum values pass through EnumHelper rather than a cast because the client and server
            // each declare their own enum type with the same name. A value the helper cannot map
            // surfaces here, during construction.
            ActivationMethod = EnumHelper.ConvertEnumToEnum<Common.Data.GazeSelectionActivationMethod, GazeSelectionActivationMethod>(serverType.ActivationMethod); 
            BypassZoom = serverType.BypassZoom;
            KeyboardSwitchTriggerEnabled = serverType.KeyboardSwitchTriggerEnabled;
            // The key stays a string, the same on both sides. It is copied without being parsed,
            // so an unparsable key name is not rejected at this point.
            KeyboardSwitchTriggerKey = serverType.KeyboardSwitchTriggerKey;
            EnableCalibrationKeyboardShortcut = serverType.EnableCalibrationKeyboardShortcut;
            EnableDockSideSwitchingShortcut = serverType.EnableDockSideSwitchingShortcut;
            EnableVisibilityShortcut = serverType.EnableVisibilityShortcut;
            // Scaling velocities and zoom durations come in standard and high-precision pairs.
            // Each member of a pair is copied on its own and no ordering between them is enforced.
            StandardScalingVelocity = serverType.StandardScalingVelocity;
            HighPrecisionScalingVelocity = serverType.HighPrecisionScalingVelocity;
            // This is a timeout in milliseconds. It is carried over as is, so zero or negative
            // values are not checked here.
            SwitchToZoomOnLowestPrecisionTimeoutInMilliseconds = serverType.SwitchToZoomOnLowestPrecisionTimeoutInMilliseconds;
            StandardZoomDurationInMilliseconds = serverType.StandardZoomDurationInMilliseconds;
            HighPrecisionZoomDurationInMilliseconds = serverType.HighPrecisionZoomDurationInMilliseconds;
            KeyboardFirstActivationTimeout = serverType.KeyboardFirstActivationTimeout;
            KeyboardSecondActivationTimeout = serverType.KeyboardSecondActivationTimeout;
            KeyboardSound = serverType.KeyboardSound;
            // The path string is shared by reference with the server object. Strings are
            // immutable, so sharing it cannot let either side change the other's value.
            KeyboardLanguageFilePath = serverType.KeyboardLanguageFilePath;
            // The taskbar dock side and the keyboard dock side are separate enums with separate
            // server counterparts. Keep each conversion on its own matching type pair.
            TaskbarDockSide = EnumHelper.ConvertEnumToEnum<Common.Data.GazeSelectionTaskbarDockSide,GazeSelectionTaskbarDockSide>(serverType.TaskbarDockSide);
            RevertToDefaultTaskForSwitch = serverType.RevertToDefaultTaskForSwitch;
            UseWordPrediction = serverType.UseWordPrediction;
            // Keyboard size and keyboard dock side use the same enum-to-enum mapping as
            // ActivationMethod. A member added on one side only will not map.
            KeyboardSize = EnumHelper.ConvertEnumToEnum<Common.Data.GazeSelectionKeyboardSize,GazeSelectionKeyboardSize>(serverType.KeyboardSize);
            KeyboardDockside = EnumHelper.ConvertEnumToEnum<Common.Data.GazeSelectionKeyboardDockSide,GazeSelectionKeyboardDockSide>(serverType.KeyboardDockside);
            // This delay is copied as is. Any bound on its range lives outside this type.
            GlobalMouseClickDelayMouseUp = serverType.GlobalMouseClickDelayMouseUp;
        }

        /// <summary>
        /// Converts the settings to a new object which can be sent to the server.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        internal Common.Settings.WindowsControlGazeSelectionSettings ToServerType()
        {
            // Each call builds a new server object, so a caller editing the result does not change
            // this instance. When a DataMember is added to this class, it also has to be added
            // here and in the constructor above, or it will not reach the server.
            return new Common.Settings.WindowsControlGazeSelectionSettings
                       {
                            TaskbarWidth = TaskbarWidth,
                            ActivationMethod = EnumHelper.ConvertEnumToEnum<GazeSelectionActivationMethod,Common.Data.GazeSelectionActivationMethod>(ActivationMethod),
                            BypassZoom = BypassZoom,
                            KeyboardSwitchTriggerEnabled = KeyboardSwitchTriggerEnabled,
                            KeyboardSwitchTriggerKey = KeyboardSwitchTriggerKey,
                            EnableCalibrationKeyboardShortcut = EnableCalibrationKeyboardShortcut,
                            EnableDockSideSwitchingShortcut = EnableDockSideSwitchingShortcut,
                            EnableVisibilityShortcut = EnableVisibilityShortcut,
                            StandardScalingVelocity = StandardScalingVelocity,
                            HighPrecisionScalingVelocity = HighPrecisionScalingVelocity,
                            SwitchToZoomOnLowestPrecisionTimeoutInMilliseconds = SwitchToZoomOnLowestPrecisionTimeoutInMilliseconds,
                            StandardZoomDurationInMilliseconds = StandardZoomDurationInMilliseconds,
                            HighPrecisionZoomDurationInMilliseconds = HighPrecisionZoomDurationInMilliseconds,
                            KeyboardFirstActivationTimeout = KeyboardFirstActivationTimeout,
                            KeyboardSecondActivationTimeout = KeyboardSecondActivationTimeout,
                            KeyboardSound = KeyboardSound,
                            KeyboardLanguageFilePath = KeyboardLanguageFilePath,
                            TaskbarDockSide = EnumHelper.ConvertEnumToEnum<GazeSelectionTaskbarDockSide,Common.Data.GazeSelectionTaskbarDockSide>(TaskbarDockSide),
                            RevertToDefaultTaskForSwitch = RevertToDefaultTaskForSwitch,
                            UseWordPrediction = UseWordPrediction,
                            KeyboardSize = EnumHelper.ConvertEnumToEnum<GazeSelectionKeyboardSize,Common.Data.GazeSelectionKeyboardSize>(KeyboardSize),
                            KeyboardDockside = EnumHelper.ConvertEnumToEnum<GazeSelectionKeyboardDockSide,Common.Data.GazeSelectionKeyboardDockSide>(KeyboardDockside),
                            GlobalMouseClickDelayMouseUp = GlobalMouseClickDelayMouseUp,
                       };
        }

    }
}
