using System.Runtime.Serialization;
using System.Windows;
// ReSharper disable once RedundantExtendsListEntry

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains configurable settings for track status view.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class TrackStatusSettings : SettingsBase
    {
        #region Public Initializers

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackStatusSettings"/> class.
        /// </summary>
        public TrackStatusSettings()
            : this( new Common.Settings.TrackStatusSettings() )
        {
        }

        internal TrackStatusSettings(Common.Settings.TrackStatusSettings serverType)
        {
            IsInteractive                  = serverType.IsInteractive;
            LeftEyeDiopter                 = serverType.LeftEyeDiopter;
            RightEyeDiopter                = serverType.RightEyeDiopter;
            TrackStatusArea                = serverType.TrackStatusArea;
            UsePersistedSizeAndLocation    = serverType.UsePersistedSizeAndLocation;
        }

        #endregion

        /// <summary>
        /// Resets all properties to default values
        /// </summary>
        public void SetDefaultValues()
        {
            var defaults = new Common.Settings.TrackStatusSettings();
            defaults.SetDefaultValues();
            TrackStatusArea = defaults.TrackStatusArea;
            LeftEyeDiopter = defaults.LeftEyeDiopter;
            RightEyeDiopter = defaults.RightEyeDiopter;
            IsInteractive = defaults.IsInteractive;
            UsePersistedSizeAndLocation = defaults.UsePersistedSizeAndLocation;
        }

        /// <summary>
        /// Gets or sets value indicating the area (on the screen) in which the the track status will be displayed.
        /// </summary>
        [DataMember]
        public Rect TrackStatusArea
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating the diopter value for the left eye when the track status window is opened.
        /// </summary>
        [DataMember]
        public double LeftEyeDiopter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating the diopter value for the right eye when the track status window is opened.
        /// </summary>
        [DataMember] public double RightEyeDiopter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the track status view supports interaction with the mouse or gaze.
        /// </summary>
        [DataMember]
        public bool IsInteractive
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the track status view should persist its size and location.
        /// If set to false, it will always centered and open in a minimal state by default.
        /// </summary>
        [DataMember]
        public bool UsePersistedSizeAndLocation
        {
            get;
            set;
        }

        internal Common.Settings.TrackStatusSettings ToServerType()
        {
            return new Common.Settings.TrackStatusSettings
                   {
                       IsInteractive                         = IsInteractive,
                       LeftEyeDiopter                        = LeftEyeDiopter,
                       RightEyeDiopter                       = RightEyeDiopter,
                       TrackStatusArea                       = TrackStatusArea,
                       UsePersistedSizeAndLocation           = UsePersistedSizeAndLocation,
                   };
        }
    }
}
