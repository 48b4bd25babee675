/*
 * Holds optional interaction feedback options: dwell and static feedback types, size, opacity,
 * colour and activation box visibility, each nullable so that null means "not set". It converts to
 * and from the matching Common.Settings type, translating the enums with EnumHelper and passing
 * nulls through unchanged. Every public setter raises PropertyChanged so bound views refresh.
 * OverrideBy layers another instance on top of this one by copying only the values that the other
 * instance has set.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Media;
using Tobii.QuavaRia.Client.Utilities;
// ReSharper disable once RedundantExtendsListEntry

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains settings for interaction feedback.
    /// </summary>
    [DataContract( Namespace = "" )]
    public sealed class FeedbackSettings : SettingsBase, INotifyPropertyChanged
    {
        #region private fields

        /// <summary>
        /// A null in any of these fields marks the option as unset, and OverrideBy depends on that
        /// to tell which values to copy.
        /// </summary>
        private DwellFeedbackType? _dwellFeedbackType;
        private StaticFeedbackType? _staticFeedbackType;
        private Color? _feedbackColor;
        private double? _feedbackSize;
        private double? _feedbackOpacity;
        private bool? _showActivationBox;

        #endregion

        /// <summary>
        /// Each read builds a new instance from the shared server-side default, so a caller can
        /// change the result without touching any other copy.
        /// </summary>
        public static FeedbackSettings Default { get { return new FeedbackSettings(Common.Settings.FeedbackSettings.Default); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackSettings"/> class.
        /// </summary>
        public FeedbackSettings()
        {
        }

        internal FeedbackSettings(Common.Settings.FeedbackSettings serverType)
        {
            SetValuesFromServerType( serverType );
        }

        /// <summary>
        /// Writes the backing fields directly rather than going through the setters, so copying
        /// server values raises no PropertyChanged events.
        /// </summary>
        private void SetValuesFromServerType( Common.Settings.FeedbackSettings serverType )
        {

            // The enum is converted only when the server value is present; a null server value
            // stays null here instead of being turned into an enum member.
            _dwellFeedbackType = serverType.DwellFeedbackType.HasValue
                              ? EnumHelper.ConvertEnumToEnum<Common.Settings.DwellFeedbackType, DwellFeedbackType>(serverType.DwellFeedbackType.Value)
                              : (DwellFeedbackType?)null;

            _staticFeedbackType = serverType.StaticFeedbackType.HasValue
                              ? EnumHelper.ConvertEnumToEnum<Common.Settings.StaticFeedbackType, StaticFeedbackType>(serverType.StaticFeedbackType.Value)
                              : (StaticFeedbackType?)null;

            // Size, opacity and colour have the same nullable types on both sides, so they are
            // copied as they are, nulls included.
            _feedbackSize = serverType.FeedbackSize;
            _feedbackOpacity = serverType.FeedbackOpacity;
            _feedbackColor = serverType.FeedbackColor;
            _showActivationBox = serverType.ShowActivationBox;
        }

        /// <summary>
        /// Gets or sets the type of feedback to use for dwell.
        /// </summary>
        [DataMember]
        public DwellFeedbackType? DwellFeedbackType
        {
            get
            {
                return _dwellFeedbackType;
            }

            set
            {
                _dwellFeedbackType = value;
                OnPropertyChanged( FeedbackProperty.DwellFeedbackType.ToString( ) );
            }
        }

        /// <summary>
        /// Gets or sets the type of feedback to use for gaze.
        /// </summary>
        [DataMember]
        public StaticFeedbackType? StaticFeedbackType
        {
            get
            {
                return _staticFeedbackType;
            }

            set
            {
                _staticFeedbackType = value;
                OnPropertyChanged( FeedbackProperty.StaticFeedbackType.ToString( ) );
            }
        }

        /// <summary>
        /// Gets or sets the size of the feedback in DIP;
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public double? FeedbackSize
        {
            get
            {
                return _feedbackSize;
            }

            set
            {
                _feedbackSize = value;
                OnPropertyChanged( FeedbackProperty.FeedbackSize.ToString( ) );
            }
        }

        /// <summary>
        /// Gets or sets the opacity of the feedback. Valid values 0-100
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public double? FeedbackOpacity
        {
            get
            {
                return _feedbackOpacity;
            }

            set
            {
                _feedbackOpacity = value;
                OnPropertyChanged( FeedbackProperty.FeedbackOpacity.ToString( ) );
            }
        }

        /// <summary>
        /// Gets or sets the color of the feedback.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public Color? FeedbackColor
        {
            get
            {
                return _feedbackColor;
            }

            set
            {
                _feedbackColor = value;
                OnPropertyChanged( FeedbackProperty.FeedbackColor.ToString( ) );
            }
        }

        /// <summary>
        /// Gets or sets whether to show the activation box for activations based on look and dwell. 
        /// The behavior is determined by the <see cref="ActivationMethod"/>.
        /// </summary>
        [DataMember]
        public bool? ShowActivationBox
        {
            get
            {
                return _showActivationBox;
            }
            set
            {
                // Only this setter skips notification when the value is unchanged, so setting true
                // twice raises one event; the other setters raise on every assignment.
                if ( value == _showActivationBox ) return;
                _showActivationBox = value;
                OnPropertyChanged( FeedbackProperty.ShowActivationBox.ToString( ) );
            }
        }
        
        #region INotifyPropertyChanged

        /// <summary>
        /// INotifyPropertyChanged implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged( string propertyName )
        {
            // With no subscribers the event field is null, and invoking it would throw a
            // NullReferenceException.
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        #endregion

        /// <summary>
        /// Reverses SetValuesFromServerType, so an option left unset here also goes to the server
        /// as null.
        /// </summary>
        internal Common.Settings.FeedbackSettings ToServerType()
        {
            return new Common.Settings.FeedbackSettings
                   {
                       DwellFeedbackType = DwellFeedbackType.HasValue
                                         ? EnumHelper.ConvertEnumToEnum<DwellFeedbackType, Common.Settings.DwellFeedbackType>(DwellFeedbackType.Value)
                                         : (Common.Settings.DwellFeedbackType?)null,
                       
                       StaticFeedbackType = StaticFeedbackType.HasValue
                              ? EnumHelper.ConvertEnumToEnum<StaticFeedbackType, Common.Settings.StaticFeedbackType>(StaticFeedbackType.Value)
                              : (Common.Settings.StaticFeedbackType?)null,
                       FeedbackColor = FeedbackColor,
                       FeedbackOpacity = FeedbackOpacity,
                       FeedbackSize = FeedbackSize,
                       ShowActivationBox = ShowActivationBox,
                   };
        }

        /// <summary>
        /// Overrides this instance with the specified other instance.
        /// </summary>
        public void OverrideBy( FeedbackSettings other )
        {
            // no changes
            if( other == null ) return;

            // The copies go through the public setters, so each copied value raises
            // PropertyChanged, while a null in other leaves this instance's value alone. For
            // example, with this size at 20 and other holding size null and opacity 50, size stays
            // 20, opacity becomes 50, and the only event is the one for opacity.
            if( other.DwellFeedbackType.HasValue )
            {
                DwellFeedbackType = other.DwellFeedbackType.Value;
            }
            if( other.StaticFeedbackType.HasValue )
            {
                StaticFeedbackType = other.StaticFeedbackType.Value;
            }
            if( other.FeedbackSize.HasValue )
            {
                FeedbackSize = other.FeedbackSize.Value;
            }
            if( other.FeedbackOpacity.HasValue )
            {
                FeedbackOpacity = other.FeedbackOpacity.Value;
            }
            if( other.FeedbackColor.HasValue )
            {
                FeedbackColor = other.FeedbackColor.Value;
            }
            // A true or false value in other is copied, but the setter raises no event when it
            // already matches this instance's value.
            if( other.ShowActivationBox.HasValue )
            {
                ShowActivationBox = other.ShowActivationBox.Value;
            }
        }
    }
}
