using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
{
    /// <summary>
    /// Keeps the constraint level of each settings type (modules and features) of the tree.
    /// </summary>
    public interface IAvailabilityController
    {
        event EventHandler<ConstraintChangedEventArgs> ConstraintChanged;

        void AddType(Type type, Type parentType = null);

        void AddConstraint(Type type, IConstraint constraint);

        /// <summary>
        /// Null for a type the controller does not hold.
        /// </summary>
        ConstraintLevel? GetConstraintLevel(Type type);

        IEnumerable<IConstraint> GetConstraints(Type type);

        void Subscribe(Type type, Action<ConstraintChangedEventArgs> constraintLevelChangedAction);

        void Unsubscribe(Type type, Action<ConstraintChangedEventArgs> constraintLevelChangedAction);
    }

    public interface IAvailabilityControllerExtensionsWrapper
    {
        bool IsEnabled<T>();
    }
}
