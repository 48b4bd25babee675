/*
 * Collects a map from constraint-factory interface types to concrete factory types, then registers
 * that map in either a Castle Windsor container or a Caliburn.Micro SimpleContainer. Subclasses
 * fill the map in their constructors through AddFactory, so the map is complete before either
 * Install overload runs.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public abstract class ConstraintsFactoriesInstallerBase : IWindsorInstaller, ISimpleContainerInstaller
    {
        protected readonly Dictionary<Type, Type> Factories = new Dictionary<Type, Type>();

        public virtual void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            foreach (var factory in Factories)
            {
                container.Register(Component.For(factory.Key).ImplementedBy(factory.Value));
            }
        }

        public virtual void Install(SimpleContainer simpleContainer)
        {
            foreach (var factory in Factories)
            {
                // Registered with a null key, so lookups go by the interface type alone, and each
                // factory instance is created once and reused.
                simpleContainer.RegisterSingleton(factory.Key, null, factory.Value);
            }
        }

        protected void AddFactory<TConstraint, TFactory>() where TConstraint : ConstraintAttribute where TFactory : IConstraintFactory<TConstraint>
        {
            // The key is the closed IConstraintFactory type, so a second factory for the same
            // attribute type replaces the first instead of adding a duplicate.
            Factories[typeof(IConstraintFactory<TConstraint>)] = typeof(TFactory);
        }
    }
}
