using System;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    /// <summary>
    /// This class constraints availability depending on the SynapticsTouchpad driver version.
    /// </summary>
    public class SynapticsTouchpadConstraintAttribute : ConstraintAttribute
    {
        public string MinimalDriverVersion { get; set; }

        /// <summary>
        /// A null or empty string returns null. Any other string must parse as a Version, or the
        /// constructor throws, for example on "abc".
        /// </summary>
        public Version GetMinimalDriverVersion() =>
            string.IsNullOrEmpty(MinimalDriverVersion) ? null : new Version(MinimalDriverVersion);
    }
}
