using System;
using System.Runtime.Serialization;
using Tobii.QuavaRia.Client.Utilities;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains client-specific settings for mouse emulator server-side functions.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class WindowsControlMouseEmulationSettings : SettingsBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether to display the gaze point magnifier.
        /// </summary>
        /// <value> <c>true</c> if the magnifier is enabled; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="MagnifierEnabled">magnifier enabled</see> is,
        /// by default, false
        /// </remarks>
        [DataMember]
        public bool MagnifierEnabled { get; set; }

        /// <summary>
        /// Gets or sets how far the mouse emulator cursor should lag behind as a percentage of it's distance
        /// to the current gaze point.
        /// </summary>
        /// <value>
        /// How far the mouse emulator cursor should lag behind as a percentage of it's distance
        /// to the current gaze point.
        /// </value>
        /// <remarks>
        /// The suggested <see cref="MouseEmulationSettings.Slowness">Slowness</see> is,
        /// by default, 100.
        /// </remarks>
        [DataMember]
        public double Slowness { get; set; }

        /// <summary>
        /// Gets or sets the diameter of the magnifier, in units of desktop screen pixels.
        /// </summary>
        /// <value>
        /// The diameter of the magnifier, in units of desktop screen pixels.
        /// </value>
        /// <remarks>
        /// The suggested magnifier size is,
        /// by default, 150.
        /// </remarks>
        [DataMember]
        public double MagnifierSize { get; set; }

        /// <summary>
        /// Gets or sets the amount the screen should be magnified inside the magnifier lens.
        /// </summary>
        /// <value>
        /// The magnifier zoom factor.
        /// </value>
        /// <remarks>
        /// The suggested zoom factor is, by default, 1.5.
        /// </remarks>
        [DataMember]
        public double ZoomFactor { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether a single left mouse click should be performed after a right mouse click.
        /// </summary>
        /// <value>
        /// <c>true</c> if left mouse clicks should be performed after right mouse clicks; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// The default value is <c>true</c>.
        /// </remarks>
        [DataMember]
        public bool AutoSwitchToLeftClickAfterRightClick { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether custom cursors should be used for mouse emulation.
        /// </summary>
        /// <value>
        /// <c>true</c> if custom cursors should be used; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// The default value is <c>false</c>.
        /// </remarks>
        [DataMember]
        public  bool UseCustomCursors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dynamic selection toolbar should be hidden
        /// </summary>
        /// <value>
        /// <c>true</c> if the menu area is hidden; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// The default value is <c>false</c>.
        /// </remarks>
        [DataMember]
        public bool HideMenu { get; set; }

        /// <summary>
        /// Gets or sets the Delay between <see cref="System.Windows.Input.MouseButtonState.Pressed"/>
        /// and <see cref="System.Windows.Input.MouseButtonState.Released"/>.
        /// This contains the <see cref="Int32"/> value counted in milliseconds.      
        /// The default value of <see cref="MouseClickDelayMouseUp"/> is <value>50</value>. 
        /// This value is limited to the range, low: 0, high: System.Int32.MaxValue.
        /// Use this option with caution and only when you have issues. 
        /// </summary>
        /// <value>The mouse-up click delay value.</value>
        [DataMember]
        public Int32 MouseClickDelayMouseUp { get; set; }


        /// <summary>
        /// Initializes a new instance of <see cref="WindowsControlMouseEmulationSettings"/>.
        /// </summary>
        public WindowsControlMouseEmulationSettings()
            : this(new Common.Settings.WindowsControlMouseEmulationSettings())
        {
        }

        /// <summary>
        /// Converts a settings object retrieved from the server to a client type,
        /// copying over all the values to new memory address.
        /// </summary>
        /// <param name="serverType">Convert from this value by copying all values.</param>
        internal WindowsControlMouseEmulationSettings(Common.Settings.WindowsControlMouseEmulationSettings serverType)
        {
            // The parameterless constructor goes through here with a new server object, so the
            // defaults documented on each property come from the server type. A null serverType
            // throws on this first read.
            MagnifierEnabled = serverType.MagnifierEnabled;
            // Slowness is a percentage of the distance to the gaze point, with 100 as the
            // documented default. It is copied without clamping.
            Slowness = serverType.Slowness;
            MagnifierSize = serverType.MagnifierSize;
            // The zoom factor is a plain multiplier, for example 1.5 shows a 150-pixel lens area
            // at one and a half times its size. It is not validated here.
            ZoomFactor = serverType.ZoomFactor;
            AutoSwitchToLeftClickAfterRightClick = serverType.AutoSwitchToLeftClickAfterRightClick;
            UseCustomCursors = serverType.UseCustomCursors;
            HideMenu = serverType.HideMenu;
            // The documented range is 0 up to Int32.MaxValue, but this copy does not enforce it. A
            // negative value from the server passes through unchanged.
            MouseClickDelayMouseUp = serverType.MouseClickDelayMouseUp;
        }

        /// <summary>
        /// Converts the settings to a new object which can be sent to the server.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        internal Common.Settings.WindowsControlMouseEmulationSettings ToServerType()
        {
            // This returns a new server object each time. The property order differs from the
            // constructor's, but since every assignment is independent, the order has no effect. A
            // new DataMember must be added in both places.
            return new Common.Settings.WindowsControlMouseEmulationSettings
            {
                AutoSwitchToLeftClickAfterRightClick = AutoSwitchToLeftClickAfterRightClick,
                MagnifierEnabled = MagnifierEnabled,
                MagnifierSize = MagnifierSize,
                Slowness = Slowness,
                UseCustomCursors = UseCustomCursors,
                ZoomFactor = ZoomFactor,
                HideMenu = HideMenu,
                MouseClickDelayMouseUp = MouseClickDelayMouseUp
            };
        }
    }
}
