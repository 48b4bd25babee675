using System;
using System.Collections.Generic;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    /// <summary>
    /// Base class for constraints factories installers
    /// </summary>
    public abstract class ConstraintsFactoriesInstallerBase : IWindsorInstaller, ISimpleContainerInstaller
    {
        /// <summary>
        /// Defines a collection of (factory interface type, factory implementing type) pairs to register with the container
        /// </summary>
        protected readonly Dictionary<Type, Type> Factories = new Dictionary<Type, Type>();

        /// <summary>
        /// Register factories with the concrete constraint attribute using Windsor
        /// </summary>
        public virtual void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            // Registers each factory with Windsor's default lifestyle; a Key registered twice
            // would fail at registration time.
            foreach (var factoryPair in Factories)
            {
                container.Register(Component.For(factoryPair.Key).ImplementedBy(factoryPair.Value));
            }
        }

        /// <summary>
        /// Register factories with the concrete constraint attribute using Caliburn.Micro
        /// </summary>
        public virtual void Install(SimpleContainer simpleContainer)
        {
            foreach (var factoryPair in Factories)
            {
                // Caliburn registration is explicitly singleton and uses no key.
                simpleContainer.RegisterSingleton(factoryPair.Key, null, factoryPair.Value);
            }
        }

        /// <summary>
        /// Constraints keep the pairing type-safe at compile time: TFactory must implement the
        /// factory interface for TConstraint.
        /// </summary>
        protected void AddFactory<TConstraint, TFactory>()
            where TConstraint : ConstraintAttribute
            where TFactory : IConstraintFactory<TConstraint>
        {
            // Uses the indexer, so a repeated attribute type silently replaces the earlier factory
            // instead of throwing.
            Factories[typeof(IConstraintFactory<TConstraint>)] = typeof(TFactory);
        }
    }
}
