using System;
using System.Windows;
using System.Runtime.Serialization;
using System.Windows.Media;
using Tobii.QuavaRia.Client.Utilities;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains configurable settings for the calibration process.
    /// Settings in this object will be sent to the Manager and applied for the next calibration process.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract(Namespace = "")]
    public sealed class CalibrationSettings : SettingsBase
    {
        #region Public Initializers

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationSettings"/> class.
        /// </summary>
        public CalibrationSettings()
            : this( new Common.Settings.CalibrationSettings() )
        {
        }

        internal CalibrationSettings(Common.Settings.CalibrationSettings serverType)
        {
            BackgroundColor = serverType.BackgroundColor;
            StimulusType = EnumHelper.ConvertEnumToEnum<Common.Settings.CalibrationStimulusType, CalibrationStimulusType>( serverType.StimulusType );
            StimulusSize = EnumHelper.ConvertEnumToEnum<Common.Settings.CalibrationStimulusSize, CalibrationStimulusSize>( serverType.StimulusSize );
            StimulusSpeed = EnumHelper.ConvertEnumToEnum<Common.Settings.CalibrationStimulusSpeed, CalibrationStimulusSpeed>( serverType.StimulusSpeed );
            StimulusColor = serverType.StimulusColor;
            PrimaryImageStimulusPath = serverType.PrimaryImageStimulusPath;
            SecondaryImageStimulusPath = serverType.SecondaryImageStimulusPath;
            PrimaryVideoStimulusPath = serverType.PrimaryVideoStimulusPath;
            SecondaryVideoStimulusPath = serverType.SecondaryVideoStimulusPath;
            CalibrationArea = serverType.CalibrationArea;
            AnimateStimuli = serverType.AnimateStimuli;
            Pattern = EnumHelper.ConvertEnumToEnum<Common.Settings.CalibrationPattern, CalibrationPattern>( serverType.Pattern );
            UseManualStepping = serverType.UseManualStepping;
            SoundFeedback = EnumHelper.ConvertEnumToEnum<Common.Settings.CalibrationSoundFeedback, CalibrationSoundFeedback>( serverType.SoundFeedback );
            ShowResultDialog = serverType.ShowResultDialog;
            IsResultDialogInteractive = serverType.IsResultDialogInteractive;
            ShowErrorDialog = serverType.ShowErrorDialog;
            UseUserPositioningGuide = serverType.UseUserPositioningGuide;
            UserPositioningGuideTimeout = serverType.UserPositioningGuideTimeout;
            RandomizePoints = serverType.RandomizePoints;
        }

        #endregion

        #region Public Manual Stepping Property

        /// <summary>
        /// When true, Tobii's default point advancing algorithm is disabled.
        /// </summary>
        /// <remarks>
        /// After a point has become the active calibration point, the calibration component will wait for
        /// a signal from the Client to accept data and advance. Failure to provide such a signal will result in
        /// a timeout that will fail the calibration process leaving existing calibration data intact.
        /// 
        /// Please see documentation for the services calibration API function StepCalibration().
        /// </remarks>
        [DataMember]
        public bool UseManualStepping
        {
            get;
            set;
        }

        #endregion

        #region Dialog Properties

        /// <summary>
        /// Gets or sets value indicating whether or not a calibration result dialog should be
        /// shown after completed calibration process.
        /// </summary>
        [DataMember]
        public bool ShowResultDialog
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets value indicating whether or not a calibration error dialog should be
        /// displayed.
        /// </summary>
        [DataMember]
        public bool ShowErrorDialog
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating whether or not the calibration result dialog should be interactive.
        /// </summary>
        [DataMember]
        public bool IsResultDialogInteractive
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating what sound feedback should be played during the calibration process.
        /// </summary>
        [DataMember]
        public CalibrationSoundFeedback SoundFeedback
        {
            get;
            set;
        }

        #endregion

        #region Stimulus and Data Properties

        /// <summary>
        /// Gets or sets value indicating background color of the screen used for the calibration process.
        /// </summary>
        [DataMember]
        public Color BackgroundColor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating the area (on the screen) in which calibration stimuli will appear.
        /// </summary>
        [DataMember]
        public Rect CalibrationArea
        {
            get;
            set;
        }
                
        /// <summary>
        /// Gets or sets value indicating the calibration stimulus type.
        /// </summary>
        [DataMember]
        public CalibrationStimulusType StimulusType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating the calibration stimulus size.
        /// </summary>
        [DataMember]
        public CalibrationStimulusSize StimulusSize
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating the calibration stimulus speed.
        /// </summary>
        [DataMember]
        public CalibrationStimulusSpeed StimulusSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating calibration stimulus color.
        /// </summary>
        [DataMember]
        public Color StimulusColor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets value indicating primary stimulus file path, image or video file path depending on stimulus type selected.
        /// </summary>
        /// <exception cref="InvalidOperationException">a stimulus type that is not handled is selected</exception>
        public string PrimaryStimulusPath
        {
            get
            {
                switch(StimulusType)
                {
                    case CalibrationStimulusType.Point:
                        return string.Empty;

                    case CalibrationStimulusType.Image:
                        return PrimaryImageStimulusPath ?? string.Empty;

                    case CalibrationStimulusType.Video:
                        return PrimaryVideoStimulusPath ?? string.Empty;

                    default:
                        throw new InvalidOperationException();
                }
            }
            set
            {
                switch(StimulusType)
                {
                    case CalibrationStimulusType.Image:
                        PrimaryImageStimulusPath = value;
                        break;

                    case CalibrationStimulusType.Video:
                        PrimaryVideoStimulusPath = value;
                        break;

                    case CalibrationStimulusType.Point:
                        break;

                    default:
                        throw new InvalidOperationException();

                }
            }

        }

        /// <summary>
        /// Gets value indicating the secondary image stimulus file path, image or video file path depending on stimulus type selected.
        /// </summary>
        public string SecondaryStimulusPath
        {
            get
            {
                switch(StimulusType)
                {
                    case CalibrationStimulusType.Point:
                        return string.Empty;
                    
                    case CalibrationStimulusType.Image:
                        return SecondaryImageStimulusPath ?? string.Empty;

                    case CalibrationStimulusType.Video:
                        return SecondaryVideoStimulusPath ?? string.Empty;

                    default:
                        throw new InvalidOperationException();
                }
            }
            set
            {
                switch(StimulusType)
                {
                    case CalibrationStimulusType.Image:
                        SecondaryImageStimulusPath = value;
                        break;

                    case CalibrationStimulusType.Video:
                        SecondaryVideoStimulusPath = value;
                        break;

                    case CalibrationStimulusType.Point:
                        break;

                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Gets or sets the primary image stimulus file path.
        /// </summary>
        [DataMember]
        public string PrimaryImageStimulusPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the secondary image stimulus file path.
        /// </summary>
        [DataMember]
        public string SecondaryImageStimulusPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the primary video stimulus file path.
        /// </summary>
        [DataMember]
        public string PrimaryVideoStimulusPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the secondary video stimulus file path.
        /// </summary>
        [DataMember]
        public string SecondaryVideoStimulusPath
        {
            get;
            set;
        }
        
        #endregion

        #region Animation, Pattern and Order Properties

        /// <summary>
        /// Gets or sets a value indicating the pattern used when presenting the calibration stimuli.
        /// </summary>
        [DataMember]
        public CalibrationPattern Pattern
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating if stimuli will be animated or not during the calibration process.
        /// </summary>
        [DataMember]
        public bool AnimateStimuli
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating if the sequence of calibration points should be randomized.
        /// </summary>
        [DataMember]
        public bool RandomizePoints
        {
            get;
            set;
        }

        #endregion

        #region User Positioning

        /// <summary>
        /// Gets or sets whether the dialog to help guiding the user into the eye-tracker tracking box should be shown before calibration starts.
        /// </summary>
        [DataMember]
        public bool UseUserPositioningGuide
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the timeout, in seconds, for the user to get in position within the eye-tracker tracking box.
        /// </summary>
        [DataMember]
        public int UserPositioningGuideTimeout
        {
            get;
            set;
        }

        #endregion

        #region ToServerType

        internal Common.Settings.CalibrationSettings ToServerType()
        {
            return new Common.Settings.CalibrationSettings
                   {
                       BackgroundColor             = BackgroundColor,
                       StimulusType                = EnumHelper.ConvertEnumToEnum<CalibrationStimulusType, Common.Settings.CalibrationStimulusType>( StimulusType ),
                       StimulusSize                = EnumHelper.ConvertEnumToEnum<CalibrationStimulusSize, Common.Settings.CalibrationStimulusSize>( StimulusSize ),
                       StimulusSpeed               = EnumHelper.ConvertEnumToEnum<CalibrationStimulusSpeed, Common.Settings.CalibrationStimulusSpeed>( StimulusSpeed ),
                       StimulusColor               = StimulusColor,
                       PrimaryImageStimulusPath    = PrimaryImageStimulusPath,
                       SecondaryImageStimulusPath  = SecondaryImageStimulusPath,
                       PrimaryVideoStimulusPath    = PrimaryVideoStimulusPath,
                       SecondaryVideoStimulusPath  = SecondaryVideoStimulusPath,
                       CalibrationArea             = CalibrationArea,
                       AnimateStimuli              = AnimateStimuli,
                       Pattern                     = EnumHelper.ConvertEnumToEnum<CalibrationPattern, Common.Settings.CalibrationPattern>( Pattern ),
                       UseManualStepping           = UseManualStepping,
                       SoundFeedback               = EnumHelper.ConvertEnumToEnum<CalibrationSoundFeedback, Common.Settings.CalibrationSoundFeedback>( SoundFeedback ),
                       ShowResultDialog            = ShowResultDialog,
                       IsResultDialogInteractive   = IsResultDialogInteractive,
                       ShowErrorDialog             = ShowErrorDialog,
                       UseUserPositioningGuide     = UseUserPositioningGuide,
                       UserPositioningGuideTimeout = UserPositioningGuideTimeout,
                       RandomizePoints = RandomizePoints
                   };
        }

        #endregion
    }
}
