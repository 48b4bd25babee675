using System.Windows;
using System.Runtime.Serialization;
using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Common.Settings;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// The SystemUserPositionGuideSettings class contains the settings from a settings file related to the System User Position Guide.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class SystemUserPositionGuideSettings : SettingsBase
    {
        #region DataMembers
        /// <summary>
        /// Gets or sets a value specifying if the System User Position Guide is set to be enabled.
        /// </summary>
        [DataMember]
        public bool IsEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value specifying the location of the System User Position Guide in percentage of the screen width and height.
        /// </summary>
        [DataMember]
        private Point Location
        {
            // The data contract serializer includes private members marked DataMember, so this
            // value is persisted even though it is not public.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value specifying if the System User Position Guide should be set to be visible all the time.
        /// </summary>
        [DataMember]
        public bool AlwaysVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the percentage of total box size that will be matched on the left horisontal direction of the sweet spot.
        /// A positive value will reduce the active box width on the left edge, while a negative value will increase it.
        /// </summary>
        [DataMember]
        private int OptimalBoxLeftPaddingPercentage
        {
            // For example, 10 takes 10 percent of the total box width off the left edge, and -10
            // adds 10 percent.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the percentage of total box size that will be matched on the right horisontal direction of the sweet spot.
        /// A positive value will reduce the active box width on the right edge, while a negative value will increase it.
        /// </summary>
        [DataMember]
        private int OptimalBoxRightPaddingPercentage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the percentage of total box size that will be matched on the top vertical direction of the sweet spot.
        /// A positive value will reduce the active box height on the top edge, while a negative value will increase it.
        /// </summary>
        [DataMember]
        private int OptimalBoxTopPaddingPercentage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the percentage of total box size that will be matched on the bottom vertical direction of the sweet spot.
        /// A positive value will reduce the active box width on the bottom edge, while a negative value will increase it.
        /// </summary>
        [DataMember]
        private int OptimalBoxBottomPaddingPercentage
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the SystemUserPositionGuideSettings class with default settings.
        /// </summary>
        public SystemUserPositionGuideSettings() : this(new Common.Settings.SystemUserPositionGuideSettings())
        {
        }

        /// <summary>
        /// serverSettings must not be null.
        /// </summary>
        internal SystemUserPositionGuideSettings(Common.Settings.SystemUserPositionGuideSettings serverSettings)
        {
            IsEnabled = serverSettings.IsEnabled;
            Location = serverSettings.Location;
            // AlwaysVisible is taken from the server value.
            AlwaysVisible = serverSettings.AlwaysVisible;
            OptimalBoxLeftPaddingPercentage =   serverSettings.OptimalBoxLeftPaddingPercentage;
            OptimalBoxRightPaddingPercentage =  serverSettings.OptimalBoxRightPaddingPercentage;
            OptimalBoxTopPaddingPercentage =    serverSettings.OptimalBoxTopPaddingPercentage;
            OptimalBoxBottomPaddingPercentage = serverSettings.OptimalBoxBottomPaddingPercentage;
        }

        /// <summary>
        /// This writes all seven values, including the private ones, into a new server object.
        /// </summary>
        internal Common.Settings.SystemUserPositionGuideSettings ToServerType()
        {
            return new Common.Settings.SystemUserPositionGuideSettings
            {
                                                                         IsEnabled = IsEnabled,
                                                                         Location = Location,
                                                                         AlwaysVisible = AlwaysVisible,
                                                                         OptimalBoxLeftPaddingPercentage = OptimalBoxLeftPaddingPercentage,
                                                                         OptimalBoxRightPaddingPercentage = OptimalBoxRightPaddingPercentage,
                                                                         OptimalBoxTopPaddingPercentage = OptimalBoxTopPaddingPercentage,
                                                                         OptimalBoxBottomPaddingPercentage = OptimalBoxBottomPaddingPercentage
            };
        }
    }
}
