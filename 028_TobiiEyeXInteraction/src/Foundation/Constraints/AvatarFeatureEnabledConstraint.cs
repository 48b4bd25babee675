/*
 * Turns the avatar settings into an availability constraint: when both DisableAttentionHighlight
 * and Avatar.Enabled are true, the constraint takes the attribute's FalseValue with justification
 * AvatarEnabled, otherwise TrueValue with Unknown. The constructor applies the current settings
 * once and then re-evaluates on every SettingsUpdated event, both through UpdateConstraint.
 * ConstraintLevel and Justification raise their change events only when the value differs.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    internal sealed class AvatarFeatureEnabledConstraint : IJustifyingConstraint<AvatarFeatureStatus>
    {
        private readonly AvatarFeatureEnabledConstraintAttribute _avatarEnabledConstraintAttribute;
        private readonly IUserSettings _userSettings;

        private ConstraintLevel _constraintLevel;
        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;

            set
            {
                // Equal values return early so ConstraintLevelChanged fires only on a real
                // transition, not on every settings update.
                if (value == _constraintLevel)
                {
                    return;
                }

                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPermanent => false;

        public event EventHandler ConstraintLevelChanged;
        public event EventHandler JustificationChanged;

        private AvatarFeatureStatus _justification;
        public AvatarFeatureStatus Justification
        {
            get => _justification;

            set
            {
                if (value == _justification)
                {
                    return;
                }

                _justification = value;
                JustificationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public AvatarFeatureEnabledConstraint(IUserSettings userStttings, AvatarFeatureEnabledConstraintAttribute avatarEnabledConstraintAttribute)
        {
            _avatarEnabledConstraintAttribute = avatarEnabledConstraintAttribute;
            _userSettings = userStttings;
            _userSettings.SettingsUpdated += OnUserSettingsUpdated;

            // When DisableAttentionHighlight is off, no update runs here, so ConstraintLevel and
            // Justification keep their enum default values until the first settings update.
            // Passing Enabled alone matches the handler's combined condition because this branch
            // has already checked the flag.
            if (_userSettings.VCam.Avatar.DisableAttentionHighlight)
            {
                UpdateConstraint(_userSettings.VCam.Avatar.Enabled);
            }
        }

        /// <summary>
        /// Recomputes from the current settings rather than from the event args and finishes
        /// synchronously, hence the completed task.
        /// </summary>
        private System.Threading.Tasks.Task OnUserSettingsUpdated(object sender, SettingsUpdatedEventArgs args)
        {
            UpdateConstraint(_userSettings.VCam.Avatar.DisableAttentionHighlight && _userSettings.VCam.Avatar.Enabled);

            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void UpdateConstraint(bool avatarEnabled)
        {
            if (avatarEnabled)
            {
                // An enabled avatar maps to FalseValue. ConstraintLevel is assigned before
                // Justification, so ConstraintLevelChanged handlers still see the previous
                // justification.
                ConstraintLevel = _avatarEnabledConstraintAttribute.FalseValue;
                Justification = AvatarFeatureStatus.AvatarEnabled;
            }
            else
            {
                ConstraintLevel = _avatarEnabledConstraintAttribute.TrueValue;
                Justification = AvatarFeatureStatus.Unknown;
            }
        }
    }
}
