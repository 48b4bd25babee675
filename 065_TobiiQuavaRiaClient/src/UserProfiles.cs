using System;
using System.Runtime.Serialization;
using Tobii.QuavaRia.Client.Utilities;
using Data = Tobii.QuavaRia.Common.Data;
using Settings = Tobii.QuavaRia.Common.Settings;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// The event arguments used for server event OnUserProfileChanged
    /// </summary>
    [DataContract]
    // Can NOT be made internal since used as argument type for contract interface IServiceCallback.OnUserProfileChanged
    public sealed class UserProfileChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the name of the user profile that was changed.
        /// </summary>
        [DataMember]
        public string UserProfileName { get; private set; }

        /// <summary>
        /// Gets how the user profile has been changed.
        /// </summary>
        [DataMember]
        public UserProfileChangeType ChangeType { get; private set; }

        public UserProfileChangedEventArgs(UserProfileChangeType changeType, string userProfileName)
        {
            ChangeType = changeType;
            UserProfileName = userProfileName;
        }

        internal UserProfileChangedEventArgs(Data.UserProfileChangedEventArgs serverType)
            : this(serverType.ChangeType.ConvertEnumToEnum<Data.UserProfileChangeType, UserProfileChangeType>(),
                   serverType.UserProfileName)
        { }

    }

    #region Blink settings

    /// <summary>
    /// Blink settings.
    /// </summary>
    [DataContract(Namespace = "")]    // empty namespace is needed since serializer is using MemberNames for property names in serialization
    public sealed class BlinkSettings : SettingsBase, System.ComponentModel.INotifyPropertyChanged
    {
        private int? _minBlinkDurationMs;

        private int? _maxBlinkDurationMs;

        public BlinkSettings()
        {
            // no-op
        }

        internal BlinkSettings(Common.Settings.BlinkSettings serverType)
        {
            SetValuesFromServerType(serverType);
        }

        public static BlinkSettings Default
        {
            get { return new BlinkSettings(Common.Settings.BlinkSettings.Default); }
        }

        /// <summary>
        /// Sets the default values from server type
        /// </summary>
        public void SetDefaultValues()
        {
            SetValuesFromServerType(Common.Settings.BlinkSettings.Default);
        }

        /// <summary>
        /// Sets the values from server type.
        /// </summary>
        /// <param name="serverType">The server type.</param>
        private void SetValuesFromServerType(Common.Settings.BlinkSettings serverType)
        {
            _minBlinkDurationMs = serverType.MinBlinkDurationMs;
            _maxBlinkDurationMs = serverType.MaxBlinkDurationMs;
        }

        /// <summary>
        /// Minimum blink duration. A blink with a shorter duration will not be considered a blink.
        /// </summary>
        [DataMember]
        public int? MinBlinkDurationMs
        {
            get { return _minBlinkDurationMs; }
            set
            {
                _minBlinkDurationMs = value;
                OnPropertyChanged("MinBlinkDurationMs");
                if (MaxBlinkDurationMs < MinBlinkDurationMs)
                {
                    MaxBlinkDurationMs = MinBlinkDurationMs;
                }
            }
        }

        /// <summary>
        /// Maximum blink duration. A blink with a longer duration will not be considered a blink.
        /// </summary>
        [DataMember]
        public int? MaxBlinkDurationMs
        {
            get { return _maxBlinkDurationMs; }
            set
            {
                _maxBlinkDurationMs = value;
                OnPropertyChanged("MaxBlinkDurationMs");
                if (MinBlinkDurationMs > MaxBlinkDurationMs)
                {
                    MinBlinkDurationMs = MaxBlinkDurationMs;
                }
            }
        }

        #region INotifyPropertyChanged related code here

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        // The implementation of INotifyPropertyChanged.PropertyChanged must be public
        // otherwise it won't be recognized by WPF runtime.
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
        
        /// <summary>
        /// Converts to server type.
        /// </summary>
        /// <returns>Server type</returns>
        internal Common.Settings.BlinkSettings ToServerType()
        {
            return new Common.Settings.BlinkSettings
            {
                MaxBlinkDurationMs = MaxBlinkDurationMs,
                MinBlinkDurationMs = MinBlinkDurationMs
            };
        }

        public void OverrideBy(BlinkSettings other)
        {
            if (other == null)
            {
                return;
            }

            if (other.MaxBlinkDurationMs.HasValue)
            {
                MaxBlinkDurationMs = other.MaxBlinkDurationMs.Value;
            }
            if (other.MinBlinkDurationMs.HasValue)
            {
                MinBlinkDurationMs = other.MinBlinkDurationMs.Value;
            }
        }
    }
    #endregion
}
