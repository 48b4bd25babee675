/*
 * Provides a default tracker state. The built-in flag and every stream availability flag read
 * false, and the hardware type reads HardwareType.GenericIpBased. The constructor builds one fixed
 * StateBag and registers a getter for each listed path, and each getter looks up its own path in
 * that bag. The class also acts as an ICompetingStateObserver for the power set-state path, but it
 * ignores the notifications. Because of that, the fallback values never change after construction.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class FallbackTrackerStateComponent : ValueStateComponentBase, ICompetingStateObserver
    {
        /// <summary>
        /// Paths served as bool values. Each one needs a node of the same name and type in _bag.
        /// </summary>
        private readonly List<PropertyPath> _providesBoolFallbackPaths;
        /// <summary>
        /// Paths served as string values through GetFallbackValue&lt;string&gt;.
        /// </summary>
        private readonly List<PropertyPath> _providesStringFallbackPaths;
        /// <summary>
        /// Paths returned by ObservesPaths. The class only lists them, since StateChanged does
        /// nothing.
        /// </summary>
        private readonly IEnumerable<PropertyPath> _observerForPaths;
        /// <summary>
        /// Default values rooted at "component.tracker". The bag is filled once in the constructor
        /// and never written to afterward.
        /// </summary>
        private readonly StateBag _bag;

        /// <summary>
        /// A path whose root segment starts with "{" has that root removed before the lookup, so
        /// the rest can match the bag's own layout. Any other path is looked up exactly as given.
        /// </summary>
        private T GetFallbackValue<T>(PropertyPath pathToState)
        {
            var path = pathToState;
            if (pathToState.Root().Path.StartsWith("{"))
            {
                path = pathToState.DropRoot();
            }

            return _bag.GetValue<T>(path);
        }


        public FallbackTrackerStateComponent()
        {
            _providesBoolFallbackPaths = new List<PropertyPath>
            {
                "component.tracker.physical.isBuiltIn",
                "component.tracker.capabilities.streams.presence.available",
                "component.tracker.capabilities.streams.gaze.available",
                "component.tracker.capabilities.streams.headpose.available",
                "component.tracker.capabilities.streams.lowfreqheadposition.available",
                "component.tracker.capabilities.streams.lowfreqheadrotation.available",
                "component.tracker.capabilities.streams.multiplefaces.available",
                "component.tracker.capabilities.streams.faceid.available",
            };

            _providesStringFallbackPaths = new List<PropertyPath>
            {
                "component.tracker.platform.hardwareType",
            };

            _observerForPaths = new List<PropertyPath>
            {
                "component.tracker.signal.power.setState"
            };

            // The nesting here mirrors the listed paths: physical.isBuiltIn,
            // capabilities.streams.<name>.available and platform.hardwareType, all under
            // "tracker". Any path added to the lists above needs a matching node here, or its
            // getter has no value to read.
            _bag = new StateBag("component.tracker",
                new PropertyBagBuilder()
                .Add("tracker", new PropertyBagBuilder()
                                    .Add("physical", new PropertyBagBuilder()
                                                        .Add("isBuiltIn", false)
                                                        .Build())
                                    .Add("capabilities", new PropertyBagBuilder()
                                                            .Add("streams", new PropertyBagBuilder()
                                                                                .Add("gaze", new PropertyBagBuilder()
                                                                                    .Add("available", false)
                                                                                    .Build())
                                                                                .Add("presence", new PropertyBagBuilder()
                                                                                    .Add("available", false)
                                                                                    .Build())
                                                                                .Add("headpose", new PropertyBagBuilder()
                                                                                    .Add("available", false)
                                                                                    .Build())
                                                                                .Add("lowfreqheadposition", new PropertyBagBuilder()
                                                                                    .Add("available", false)
                                                                                    .Build())
                                                                                .Add("lowfreqheadrotation", new PropertyBagBuilder()
                                                                                    .Add("available", false)
                                                                                    .Build())
                                                                                .Add("multiplefaces", new PropertyBagBuilder()
                                                                                    .Add("available", false)
                                                                                    .Build())
                                                                                .Add("faceid", new PropertyBagBuilder()
                                                                                    .Add("available", false)
                                                                                    .Build())
                                                                                 .Build())
                                                            .Build())
                                    .Add("platform", new PropertyBagBuilder()
                                                    .Add("hardwareType", HardwareType.GenericIpBased)
                                                    .Build())
                                    .Build())
                .Build());

            for (int i = 0; i < _providesBoolFallbackPaths.Count; i++)
            {
                // The path is copied into a fresh local on each pass so that each lambda captures
                // its own path. In a C# for loop, i is one shared variable. A closure reading
                // _providesBoolFallbackPaths[i] would therefore see the final i, which equals
                // Count.
                var path = _providesBoolFallbackPaths[i];

                // The getter ignores its parameter. Every request for this path returns the same
                // bag value.
                AddValueByGetter(path, _ => GetFallbackValue<bool>(path));
            }

            for (int i = 0; i < _providesStringFallbackPaths.Count; i++)
            {
                // This takes a per-iteration copy for the same capture reason as the bool loop.
                var path = _providesStringFallbackPaths[i];

                AddValueByGetter(path, _ => GetFallbackValue<string>(path));
            }

            // Rank is set after all getters are registered, to 1000, the same value the other
            // fallback components use.
            Rank = 1000;
        }


        /// <summary>
        /// Accepts every parameter with no error, so this fallback can always answer.
        /// </summary>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return true;
        }

        public IEnumerable<PropertyPath> ObservesPaths => _observerForPaths;

        /// <summary>
        /// Reports itself as not a store.
        /// </summary>
        public bool IsStore => false;

        /// <summary>
        /// The observed power path changes nothing here; _bag keeps its defaults.
        /// </summary>
        public void StateChanged(IStateBag stateBag)
        {
            // Do Nothing
        }
    }
}
