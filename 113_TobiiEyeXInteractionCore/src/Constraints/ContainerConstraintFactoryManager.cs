/*
 * Turns a constraint attribute into a live constraint by resolving the matching factory from the
 * Windsor container at call time, instead of keeping a registry of its own.
 */
using System;
using System.Reflection;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    /// <summary>
    ///     Custom constraint factory manager that resolves all needed dependencies through the dependency container.
    /// </summary>
    public class ContainerConstraintFactoryManager : IConstraintFactoryManager
    {
        private readonly IWindsorContainer _windsorContainer;

        public ContainerConstraintFactoryManager(IWindsorContainer windsorContainer)
        {
            _windsorContainer = windsorContainer;
        }

        public void RegisterFactoryForAttribute<T>(IConstraintFactory<T> constraintFactory) where T : ConstraintAttribute
        {
            // Direct registration is refused; factories reach the container only through
            // installers such as ConstraintsFactoriesInstallerBase.
            throw new InvalidOperationException("All factories should be registered through container");
        }

        public IConstraint GetConstraint<T>(T constraintAttribute) where T : ConstraintAttribute
        {
            // Uses the runtime type rather than T. For example, a LicenseConstraintAttribute
            // passed as plain ConstraintAttribute still resolves
            // IConstraintFactory<LicenseConstraintAttribute>.
            var constraintAttributeType = constraintAttribute.GetType();
            var factoryType = typeof(IConstraintFactory<>).MakeGenericType(constraintAttributeType);
            var factory = _windsorContainer.Resolve(factoryType);
            var createConstraintMethod = factoryType.GetMethod("CreateConstraint");
            // Reflection is needed because the closed factory type is known only at runtime, and
            // any exception thrown by the factory arrives wrapped in a TargetInvocationException.
            return (IConstraint)createConstraintMethod.Invoke(factory, new object[] { constraintAttribute });
        }
    }
}
