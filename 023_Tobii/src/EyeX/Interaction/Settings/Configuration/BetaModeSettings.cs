/*
 * Exposes a read-only beta flag that is worked out from the root's release maturity rather than
 * stored. The class carries a branding config constraint that names its own type.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    [BrandingConfigConstraint(typeof(BetaModeSettings), FalseValue = ConstraintLevel.NotAvailable)]
    public class BetaModeSettings : SettingsBase, IFeatureSettings
    {
        #region Constructor

        public BetaModeSettings(SettingsRoot root) : base(root)
        {
		}

		#endregion

		#region Properties
		
		public bool Enabled
		{
			// True for Alpha or Beta and false only for Production; the explicit cast throws
			// InvalidCastException if the root does not implement IUserSettings.
			get { return  ((IUserSettings)Root).ReleaseMaturityLevel != ReleaseMaturity.Production; }
		}

		
		#endregion
    }
}
