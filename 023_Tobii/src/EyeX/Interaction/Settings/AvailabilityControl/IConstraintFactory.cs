using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
{
    public interface IConstraintFactory<in TConstraintAttribute> where TConstraintAttribute : ConstraintAttribute
    {
        IConstraint CreateConstraint(TConstraintAttribute constraintAttribute);
    }

    /// <summary>
    /// Finds the factory for an attribute's runtime type and builds its constraint.
    /// </summary>
    public interface IConstraintFactoryManager
    {
        void RegisterFactoryForAttribute<T>(IConstraintFactory<T> constraintFactory) where T : ConstraintAttribute;

        IConstraint GetConstraint<T>(T constraintAttribute) where T : ConstraintAttribute;
    }
}
