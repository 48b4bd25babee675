/*
 * Extends the Castle default component activator so components can also be built through
 * non-public instance constructors. Before the base class picks a constructor, the implementation
 * type's non-public constructors are added to the component model as candidates. Each candidate's
 * dependencies come from that constructor's parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.ComponentActivator;
using Castle.MicroKernel.Context;

namespace Tobii.EyeX.Interaction.Core.Bootstrapping
{
    public class NonPublicComponentActivator : DefaultComponentActivator
    {
        /// <summary>
        /// Holds the implementation types already scanned and also serves as the lock object for
        /// the scan.
        /// </summary>
        private readonly List<Type> _loadedTypes;

        public NonPublicComponentActivator(ComponentModel model, IKernelInternal kernel, ComponentInstanceDelegate onCreation, ComponentInstanceDelegate onDestruction)
            : base(model, kernel, onCreation, onDestruction)
        {
            _loadedTypes = new List<Type>();
        }

        protected override ConstructorCandidate SelectEligibleConstructor(CreationContext context)
        {
            // The lock keeps concurrent resolutions from scanning the same type twice and adding
            // duplicate candidates.
            lock (_loadedTypes)
            {
                if (!_loadedTypes.Contains(Model.Implementation))
                {
                    // Marking the type before adding constructors means each implementation type is
                    // scanned at most once per activator.
                    _loadedTypes.Add(Model.Implementation);
                    foreach (var constructor in Model.Implementation.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                    {
                        Model.AddConstructor(new ConstructorCandidate(constructor, constructor.GetParameters().Select(pi => new ConstructorDependencyModel(pi)).ToArray()));
                    }
                }
            }
            
            // Selection runs on every call, while the candidate scan happens once per type.
            return base.SelectEligibleConstructor(context);
        }
    }
}
