/*
 * Drives the dialog for naming a new calibration profile. Init must supply the calibration
 * configuration before Start, which the view calls on load and which fills in a default name when
 * no profiles exist yet. Every change to Name clears ErrorMessage and refreshes CanApply.
 * ValidateTextInput checks characters, and TryApply checks emptiness, uniqueness and the reserved
 * name before raising Completed. Cancel and CleanupAfterCompletion both raise CloseWindow, which
 * the view uses to close its window.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.Localization;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.Common.Presentation;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Configuration.CreateNewProfile.ViewModels
{
    public class NewProfileViewModel : PropertyChangedBase
    {
        private string _name;

        private string _errorMessage;
        /// <summary>
        /// Supplies the existing profile names. It is null until Init, which is why Start refuses
        /// to run without it.
        /// </summary>
        private CalibrationConfiguration _calibrationFlowConfiguration;

        public event EventHandler Completed;
        public event EventHandler Canceled;
        public event EventHandler CloseWindow;

        public NewProfileViewModel()
        {
            Name = string.Empty;
            // Cancel is always enabled.
            CancelCommand = new Command(_ => { Cancel(); }, _ => { return true; });
        }

        public bool CanApply
        {
            get
            {
                // False for null, empty or whitespace-only names, such as "   ".
                return !string.IsNullOrEmpty(Name) && !Name.All(char.IsWhiteSpace);
            }
        }

        public string Name
        {
            get => _name;

            set
            {
                if (_name != value)
                {
                    _name = value;
                    // Any edit wipes the previous error. CanApply is announced again because it
                    // depends on Name.
                    ErrorMessage = string.Empty;
                    NotifyPropertyChanged(() => Name);
                    NotifyPropertyChanged(() => CanApply);
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            protected set
            {
                if (_errorMessage == value)
                {
                    return;
                }

                _errorMessage = value;

                NotifyPropertyChanged(() => ErrorMessage);
            }
        }

        public ICommand CancelCommand { get; private set; }

        public bool ValidateTextInput(string textInput)
        {
            var validationResult = Validate(textInput);
            if (validationResult != ValidationResult.ValidResult)
            {
                // The error text comes from Validate; a null ErrorContent shows as an empty
                // message.
                ErrorMessage = validationResult.ErrorContent != null ? (string)validationResult.ErrorContent : string.Empty;
                return false;
            }

            ErrorMessage = string.Empty;
            return true;
        }

        public void ClearErrorMessage()
        {
            ErrorMessage = string.Empty;
        }

        public bool TryApply()
        {
            // The checks run in this order and stop at the first failure, each setting its own
            // localized message. Only a name that passes all three raises Completed.
            if (!CanApply)
            {
                ErrorMessage = LanguageResources.NewProfile_MessageBody_ErrorEmptyUserProfile;
                return false;
            }

            if (ProfileNameIsUnique(Name) == false)
            {
                ErrorMessage = LanguageResources.NewProfile_MessageBody_ErrorDuplicatedUserProfile;
                return false;
            }

            if (Name == "Guest")
            {
                ErrorMessage = LanguageResources.NewProfile_MessageBody_ErrorGuestReservedName;
                return false;
            }

            RaiseCompleted();
            return true;
        }

        public void Cancel()
        {
            // CloseWindow listeners run before Canceled listeners.
            Close();
            RaiseCancel();
        }

        public void Init(CalibrationConfiguration calibrationFlowConfiguration)
        {
            _calibrationFlowConfiguration = calibrationFlowConfiguration;
        }

        public void Start()
        {
            this.LogDebug("NewProfileViewModel: Start");
            if (_calibrationFlowConfiguration == null)
            {
                throw new InvalidOperationException("Need to set CalibrationFlowConfiguration before calling Start");
            }
            SetDefaultProfileName();
        }

        public void CleanupAfterCompletion()
        {
            Close();
        }
        private void RaiseCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
        private void Close()
        {
            RaiseClose();
        }
        private void RaiseCancel()
        {
            Canceled?.Invoke(this, EventArgs.Empty);
        }
        private void RaiseClose()
        {
            CloseWindow?.Invoke(this, EventArgs.Empty);
        }
        private ValidationResult Validate(object value)
        {
            // Valid when ValidateUserProfileName finds no offending characters. "Home 1" passes,
            // while "Home#1" or any name over 255 characters fails with the single-character error
            // message.
            if (string.IsNullOrEmpty(CalibrationProfileConfigurationUtils.ValidateUserProfileName((string)value)))
            {
                return new ValidationResult(true, null);
            }
            var content = string.Format(CultureInfo.CurrentCulture, "{0}",
                                  LanguageResources.NewProfile_Body_ErrorSingleCharacter);
            return new ValidationResult(false, content);
        }

        private bool ProfileNameIsUnique(string name)
        {
            // The name is trimmed before the lookup, so " Home " counts as a duplicate of an
            // existing "Home".
            var profile = CalibrationProfileConfigurationUtils.CreateProfileName(name);
            return !_calibrationFlowConfiguration.Profiles.Contains(profile);
        }

        private void SetDefaultProfileName()
        {
            // A default is proposed only for the very first profile.
            if (_calibrationFlowConfiguration.Profiles.Any())
            {
                return;
            }

            string defaultProfileName = Environment.UserName;
            if (Validate(defaultProfileName) == ValidationResult.ValidResult)
            {
                // Uses the Windows user name only if its characters pass validation, cut to 15
                // characters, so a 20-character name keeps its first 15.
                Name = defaultProfileName.Length > 15 ? defaultProfileName.Substring(0, 15) : defaultProfileName;
            }
        }
    }
}
