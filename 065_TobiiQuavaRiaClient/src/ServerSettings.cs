using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Common.Settings;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// The ServerSettings class contains all settings belonging to the server that are configurable by the user
    /// </summary>
    public sealed class ServerSettings : SettingsBase
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerSettings()
        {
            // Init with default values
            SetDefaultValues();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serverSettings">The server side settings to take the values from.</param>
        public ServerSettings(Common.Settings.ServerSettings serverSettings)
        {
            // Values come from the given server object, which must not be null.
            SetValuesFromServerSideType(serverSettings);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether experience data for Tobii (e.g. feature used,
        /// operating system, errorlogs, etc.) is gathered or not.
        /// </summary>
        /// <remarks>
        /// The client application, which is using the Tobii EyeX Software, is also notified whether this setting is enabled or not.
        /// Based on the notification of this setting, the client application can display its own gathered information to the end user.
        /// </remarks>
        public bool GatherStatisticsEnabled { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets all server settings to their default values.
        /// </summary>
        public void SetDefaultValues()
        {
            // Defaults come from the server-side type's constructor, so client and server defaults
            // stay the same.
            var serverType = new Common.Settings.ServerSettings();
            SetValuesFromServerSideType(serverType);
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// This must copy every setting that ToServerType writes back. When adding a setting,
        /// update both methods.
        /// </summary>
        private void SetValuesFromServerSideType(Common.Settings.ServerSettings serverType)
        {
            GatherStatisticsEnabled = serverType.GatherStatisticsEnabled;
            
        }

        /// <summary>
        /// This builds a new server object, so later changes to this instance do not reach it.
        /// </summary>
        internal Common.Settings.ServerSettings ToServerType()
        {
            return new Common.Settings.ServerSettings
                       {
                           GatherStatisticsEnabled = GatherStatisticsEnabled,
                       };
        }
        #endregion
    }
}
