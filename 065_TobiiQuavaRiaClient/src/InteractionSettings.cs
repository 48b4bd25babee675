using System;
using System.Runtime.Serialization;
using System.Windows;
using Tobii.QuavaRia.Client.Utilities;
// ReSharper disable RedundantExtendsListEntry

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains defualt interaction settings to be used if the corresponding Smart Button
    /// setting is not set.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract( Namespace = "" )]
    public sealed class InteractionSettings : SettingsBase
    {
        #region Public Initializers

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractionSettings"/> class.
        /// </summary>
        public InteractionSettings()
        {
            BlinkSettings = new BlinkSettings( );
            SwitchSettings = new SwitchSettings( );
            FeedbackSettings = new FeedbackSettings( );
        }

        internal InteractionSettings(Common.Settings.InteractionSettings serverType)
        {
            SetValuesFromServerType( serverType );
        }

        #endregion

        #region Interaction Properties

        /// <summary>
        /// Gets or sets value indicating if interaction is enabled or not.
        /// </summary>
        [DataMember]
        public bool? Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating the default dwell time to use for dwell based activations.
        /// </summary>
        [DataMember]
        public TimeSpan? DwellTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether to hide feedback indicators from eye tracker in the Gaze Plotter or other tools.
        /// </summary>
        [DataMember]
        public bool? HideFeedbackIndicator
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the desired activation method for the Snap plugin.
        /// </summary>
        [DataMember]
        public ActivationMethod? ActivationMethod
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the settings for hardware switch interaction.
        /// </summary>
        [DataMember]
        public SwitchSettings SwitchSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets settings for activation feedback.
        /// </summary>
        [DataMember]
        public FeedbackSettings FeedbackSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the settings for eye blink interaction.
        /// </summary>
        [DataMember]
        public BlinkSettings BlinkSettings
        {
            get;
            set;
        }

        
        #endregion

        #region Public API

        /// <summary>
        /// Returns a blank settings object
        /// </summary>
        public static InteractionSettings Default { get { return new InteractionSettings( Common.Settings.InteractionSettings.Default ); } }

        /// <summary>
        /// Overrides the current settings by the other instance, swapping any values from the other
        /// instance that is not null
        /// </summary>
        public void OverrideBy( InteractionSettings other )
        {
            if( other == null )
            {
                return;
            }

            if( other.Enabled.HasValue )
            {
                Enabled = other.Enabled;
            }
            if( other.DwellTime.HasValue )
            {
                DwellTime = other.DwellTime;
            }
            if( other.HideFeedbackIndicator.HasValue )
            {
                HideFeedbackIndicator = other.HideFeedbackIndicator;
            }
            if( other.ActivationMethod.HasValue )
            {
                ActivationMethod = other.ActivationMethod;
            }
            if( other.SwitchSettings != null )
            {
                if( SwitchSettings == null ) SwitchSettings = new SwitchSettings( );
                SwitchSettings.OverrideBy( ( SwitchSettings ) other.SwitchSettings.Clone( ) );
            }
            if( other.FeedbackSettings != null )
            {
                if( FeedbackSettings == null ) FeedbackSettings = new FeedbackSettings( );
                FeedbackSettings.OverrideBy( ( FeedbackSettings ) other.FeedbackSettings.Clone( ) );
            }
            if( other.BlinkSettings != null )
            {
                if( BlinkSettings == null ) BlinkSettings = new BlinkSettings( );
                BlinkSettings.OverrideBy( ( BlinkSettings ) other.BlinkSettings.Clone( ) );
            }
        }

        #endregion

        #region Serveer type helpers

        private void SetValuesFromServerType(Common.Settings.InteractionSettings serverType)
        {
            if( serverType == null ) return;

            Enabled = serverType.Enabled;
            DwellTime = serverType.DwellTime;
            HideFeedbackIndicator = serverType.HideFeedbackIndicator;


            ActivationMethod     = serverType.ActivationMethod.HasValue
                                 ? EnumHelper.ConvertEnumToEnum<Common.Settings.ActivationMethod, ActivationMethod>(serverType.ActivationMethod.Value)
                                 : (ActivationMethod?)null;

            SwitchSettings        = serverType.SwitchSettings   != null ? new SwitchSettings( serverType.SwitchSettings ) : null;
            FeedbackSettings      = serverType.FeedbackSettings != null ? new FeedbackSettings( serverType.FeedbackSettings ) : null;
            BlinkSettings         = serverType.BlinkSettings    != null ? new BlinkSettings( serverType.BlinkSettings ) : null;
        }

        internal Common.Settings.InteractionSettings ToServerType()
        {
            Common.Settings.ActivationMethod? activationMethod = null;
            if(ActivationMethod.HasValue)
            {
                activationMethod = EnumHelper.ConvertEnumToEnum<ActivationMethod, Common.Settings.ActivationMethod>(ActivationMethod.Value);
            }

            return new Common.Settings.InteractionSettings
                       {
                           ActivationMethod      = activationMethod,
                           BlinkSettings         = BlinkSettings     != null ? BlinkSettings.ToServerType( ) : null,
                           DwellTime             = DwellTime,
                           Enabled               = Enabled,
                           FeedbackSettings      = FeedbackSettings  != null ? FeedbackSettings.ToServerType() : null,
                           HideFeedbackIndicator = HideFeedbackIndicator,
                           SwitchSettings        = SwitchSettings    != null ? SwitchSettings.ToServerType( ) : null,
                       };

        }

        #endregion
    }
}
