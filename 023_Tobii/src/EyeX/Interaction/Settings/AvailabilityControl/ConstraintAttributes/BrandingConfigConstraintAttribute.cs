/*
 * Declares three attribute types derived from ConstraintAttribute that attach availability
 * conditions to settings classes. One carries a bundle stack number, one a settings Type, and one
 * a ReleaseMaturity level. The attributes only hold data; the settings classes apply them with the
 * inherited FalseValue set.
 */
using System;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
	/// <summary>
	/// Constrainer
	/// </summary>
	public class BundleStackConstraintAttribute : ConstraintAttribute
	{
		#region Properties
		public int BundleStack { get; set; }
	    #endregion
    }

    /// <summary>
    /// Constrainer
    /// </summary>
    public sealed class BrandingConfigConstraintAttribute : ConstraintAttribute
    {
        #region Constructor

        /// <summary>
        /// Constrainer
        /// </summary>
        public BrandingConfigConstraintAttribute(Type type)
        {
            Type = type;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Corrosponding Type
        /// </summary>
        public Type Type { get; set; }

        #endregion

    }

    public sealed class ReleaseMaturityConstraintAttribute : ConstraintAttribute
    {
        /// <summary>
        /// Defaults to Production, the last ReleaseMaturity member, when the attribute does not set
        /// a level.
        /// </summary>
        public ReleaseMaturity ReleaseMaturity { get; set; } = ReleaseMaturity.Production;
    }
}
