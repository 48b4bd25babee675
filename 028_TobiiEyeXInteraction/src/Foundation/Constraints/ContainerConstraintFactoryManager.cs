/*
 * Looks up constraint factories in the Windsor container instead of keeping its own registry,
 * which is why manual registration always throws.
 */
using System;
using System.Reflection;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    public class ContainerConstraintFactoryManager : IConstraintFactoryManager
    {
        private readonly IWindsorContainer _windsorContainer;

        public ContainerConstraintFactoryManager(IWindsorContainer windsorContainer)
        {
            _windsorContainer = windsorContainer;
        }

        public void RegisterFactoryForAttribute<T>(IConstraintFactory<T> constraintFactory) where T : ConstraintAttribute
        {
            throw new InvalidOperationException("All factories should be registered through container");
        }

        public IConstraint GetConstraint<T>(T constraintAttribute) where T : ConstraintAttribute
        {
            // Closes IConstraintFactory<> over the attribute's runtime type, not T, so an
            // attribute passed as its base type still reaches its own factory. A null attribute
            // throws here, and a type with no registered factory fails in Resolve.
            // CreateConstraint is then called by reflection.
            var factoryType = typeof(IConstraintFactory<>).MakeGenericType(constraintAttribute.GetType());

            var factory = _windsorContainer.Resolve(factoryType);

            var method = factoryType.GetMethod("CreateConstraint");
            return (IConstraint)method.Invoke(factory, new object[] { constraintAttribute });
        }
    }
}
