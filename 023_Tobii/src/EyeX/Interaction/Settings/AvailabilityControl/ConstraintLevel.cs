using System;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
{
    /// <summary>
    /// How far a settings type is available. Levels are flags and combine with OR: the combined
    /// level keeps every restriction any constraint reports (Enabled is no restriction).
    /// </summary>
    [Flags]
    public enum ConstraintLevel
    {
        Enabled = 0,

        /// <summary>
        /// Shown but cannot run (CreateIsEnabledFunc is false).
        /// </summary>
        Disabled = 1,

        /// <summary>
        /// Not shown (CreateIsVisibleFunc is false).
        /// </summary>
        NotExposed = 2,

        /// <summary>
        /// Neither shown nor run, e.g. without a licence.
        /// </summary>
        NotAvailable = Disabled | NotExposed,

        /// <summary>
        /// The flag the feature toggler checks before running a feature.
        /// </summary>
        Unavailable = Disabled,

        /// <summary>
        /// Names the interaction core (028, 113) uses: Available, High and Satisfied are no
        /// restriction, Locked, Low and Unsatisfied leave the feature shown but unable to run,
        /// H11Locked hides it.
        /// </summary>
        Available = Enabled,
        High = Enabled,
        Satisfied = Enabled,
        Low = Disabled,
        Unsatisfied = Disabled,
        Locked = Disabled,
        H11Locked = NotExposed,

        /// <summary>
        /// The name the plug-in (077) checks for "a constraint keeps it from being changed".
        /// </summary>
        Explicit = Disabled
    }
}
