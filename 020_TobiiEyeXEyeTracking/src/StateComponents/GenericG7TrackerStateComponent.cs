using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    // ReSharper disable once InconsistentNaming
    public class GenericG7TrackerStateComponent : GenericTrackerStateComponentBase
    {
        public GenericG7TrackerStateComponent(IStateGetter stateGetter) : base(stateGetter)
        {
            // When in a ServiceChannel system (ES1.x), G7 is always present via ServiceChannel.
            AddValueByGetter<bool>(ServiceChannelPropertyPath, _ => true);

            // G5 and G7 are in architecture similar to G4
            AddValueByGetter<bool>(IsBuiltInPropertyPath, IsBuiltIn);
        }

        public override string HardwareType => Tobii.EyeX.EyeTracking.StateComponents.HardwareType.G7;

        /// <summary>
        /// Eligibility requires a generation starting with "is5", ignoring case. A null generation
        /// is never eligible.
        /// </summary>
        protected override bool HardwareIsProperType(string generation, string model) => generation?.ToLowerInvariant().StartsWith(Generation.Is5) ?? false;
    }
}
