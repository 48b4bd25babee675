using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
{
    /// <summary>
    /// One condition on a settings type, built from a ConstraintAttribute by its factory.
    /// </summary>
    public interface IConstraint
    {
        ConstraintLevel ConstraintLevel { get; }

        /// <summary>
        /// A permanent constraint never changes its level and is not watched.
        /// </summary>
        bool IsPermanent { get; }

        event EventHandler ConstraintLevelChanged;
    }

    public interface IJustificationChanged
    {
        event EventHandler JustificationChanged;
    }

    /// <summary>
    /// A constraint that tells why it has its level.
    /// </summary>
    public interface IJustifyingConstraint<out TJustification> : IConstraint, IJustificationChanged
    {
        TJustification Justification { get; }
    }

    public interface IJustifyingEnumerableConstraint<out TJustification> : IConstraint, IJustificationChanged
    {
        IEnumerable<TJustification> Justifications { get; }
    }
}
