using System.Windows.Controls;
// ReSharper disable once RedundantExtendsListEntry
using System.Runtime.Serialization;


namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains configurable settings for system menus.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class SystemMenuSettings : SettingsBase
    {
        #region Public Initializers

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemMenuSettings"/> class.
        /// </summary>
        public SystemMenuSettings()
        {
            InitFields( );
        }

        internal SystemMenuSettings( Common.Settings.SystemMenuSettings serverSettings )
        {
            SystemControlWindowDockSide = serverSettings.SystemControlWindowDockSide;
            SystemControlWindowPopupDelayMs = serverSettings.SystemControlWindowPopupDelayMs;
        }

        private void InitFields( )
        {
            SystemControlWindowDockSide = Dock.Bottom;
        }

        #endregion
        
        /// <summary>
        /// Gets or sets a value indicating in which edge of the screen the windows controls (in the minimized state) will be docked to.
        /// </summary>
        [DataMember]
        public Dock? SystemControlWindowDockSide
        {
            get;
            set;
        }

        /// <summary>
        /// The windows controls will minimize after this amount of time has passed since being popped out id the cursor/gaze
        /// is no longer on the indicator or in the window.
        /// </summary>
        [DataMember]
        public int SystemControlWindowPopupDelayMs
        {
            get;
            set;
        }

        internal Common.Settings.SystemMenuSettings ToServerType() {
            return new Common.Settings.SystemMenuSettings
                   {
                       SystemControlWindowDockSide = SystemControlWindowDockSide,
                       SystemControlWindowPopupDelayMs = SystemControlWindowPopupDelayMs
                   };
        }
    }
}
