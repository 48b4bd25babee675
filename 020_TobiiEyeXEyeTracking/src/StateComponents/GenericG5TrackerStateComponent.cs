/*
 * Shared MEF-exported competing state provider for the G5 tracker kind. It reports presence and
 * gaze capability as always true, and it accepts a tracker only when the hardware generation
 * string starts with the Is20 prefix after lowercasing.
 */
using System;
using System.ComponentModel.Composition;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ICompetingStateProvider))]
    public class GenericG5TrackerStateComponent : GenericTrackerStateComponentBase
    {
        [ImportingConstructor]
        public GenericG5TrackerStateComponent(
            [Import(typeof (IStateComponentManager))] IStateGetter stateGetter)
            : base(stateGetter)
        {
            // The constant getters ignore their argument, so every tracker this component accepts
            // advertises both capabilities.
            AddValueByGetter(PresenceCapabilityPropertyPath, _ => true);
            AddValueByGetter(GazeCapabilityPropertyPath, _ => true);
        }

        public override string HardwareType
        {
            get { return StateComponents.HardwareType.G5; }
        }

        /// <summary>
        /// The model argument is not consulted, so only the generation decides the match.
        /// </summary>
        protected override bool HardwareIsProperType(string generation, string model)
        {
            // A null generation fails. Otherwise require the Is20 generation prefix.

            return generation?.ToLower().StartsWith(Generation.Is20) ?? false;
        }
    }
}
