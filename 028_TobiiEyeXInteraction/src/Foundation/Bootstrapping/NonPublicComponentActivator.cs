/*
 * Windsor component activator that lets the container build components through non-public instance
 * constructors. Before Windsor picks a constructor, it adds each non-public instance constructor
 * of the implementation type to the component model's candidates, once per activator. It then
 * defers to the default selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.ComponentActivator;
using Castle.MicroKernel.Context;

namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    public class NonPublicComponentActivator : DefaultComponentActivator
    {
        /// <summary>
        /// Types this activator has already scanned; each activator keeps its own list, so the scan
        /// runs once per activator instance.
        /// </summary>
        readonly List<Type> _loadedTypes;

        public NonPublicComponentActivator(ComponentModel model, IKernelInternal kernel, ComponentInstanceDelegate onCreation, ComponentInstanceDelegate onDestruction)
            : base(model, kernel, onCreation, onDestruction)
        {
            _loadedTypes = new List<Type>();
        }

        protected override ConstructorCandidate SelectEligibleConstructor(CreationContext context)
        {
            lock (_loadedTypes)
            {
                // The implementation type is scanned once; later resolves reuse the candidates already
                // added to Model.
                if (!_loadedTypes.Contains(Model.Implementation))
                {
                    _loadedTypes.Add(Model.Implementation);

                    // NonPublic with Instance returns private, protected and internal instance
                    // constructors, but neither public nor static ones.
                    var constructors = Model.Implementation.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance);
                    foreach (var constructor in constructors)
                    {
                        Model.AddConstructor(new ConstructorCandidate(constructor, constructor.GetParameters().Select(pi => new ConstructorDependencyModel(pi)).ToArray()));
                    }
                }
            }
            // The default logic now chooses among all candidates, non-public ones included,
            // favouring the constructor with the most dependencies it can satisfy.
            return base.SelectEligibleConstructor(context);
        }
    }
}
