using System.Runtime.Serialization;
using Tobii.QuavaRia.Client.Utilities;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains configurable settings for service client control.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract( Namespace = "" )]
    public sealed class ClientSettings : SettingsBase
    {
        internal ClientSettings(Common.Settings.ClientSettings copyFrom)
        {
            PubliclyVisible = copyFrom.PubliclyVisible;
            SupportsWindowsControl = copyFrom.SupportsWindowsControl;
            GlobalLogLevel = copyFrom.GlobalLogLevel;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ClientSettings( ) : this( new Common.Settings.ClientSettings( ) )
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the Tobii Peltemex client is discoverable from the network.
        /// </summary>
        [DataMember]
        public bool PubliclyVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the Tobii Peltemex client application supports external
        /// control of the main window by the Tobii platform.
        /// </summary>
        /// <remarks>
        /// When set to true the main application window will be hidden upon start-up.
        /// </remarks>
        [DataMember]
        public bool SupportsWindowsControl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the global log level to use for logging diagnostics client settings.
        /// </summary>
        [DataMember]
        public int GlobalLogLevel
        {
            get;
            set;
        }

        internal Common.Settings.ClientSettings ToServerType()
        {
            return new Common.Settings.ClientSettings
                   {
                       GlobalLogLevel = GlobalLogLevel,
                       PubliclyVisible = PubliclyVisible,
                       SupportsWindowsControl = SupportsWindowsControl
                   };
        }
    }
}
