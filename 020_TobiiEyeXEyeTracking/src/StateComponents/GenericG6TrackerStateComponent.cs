using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    // ReSharper disable once InconsistentNaming
    public class GenericG6TrackerStateComponent : GenericTrackerStateComponentBase
    {
        public GenericG6TrackerStateComponent(IStateGetter stateGetter) : base(stateGetter)
        {
            // When in a ServiceChannel system (ES1.x), G6 is always present via ServiceChannel.
            AddValueByGetter<bool>(ServiceChannelPropertyPath, _ => true);

            // G5 and G6 are in architecture similar to G4
            AddValueByGetter<bool>(IsBuiltInPropertyPath, IsBuiltIn);
        }

        public override string HardwareType => Tobii.EyeX.EyeTracking.StateComponents.HardwareType.G6;

        /// <summary>
        /// Eligibility requires a generation starting with "is4", ignoring case. A null generation
        /// is never eligible.
        /// </summary>
        protected override bool HardwareIsProperType(string generation, string model) => generation?.ToLowerInvariant().StartsWith(Generation.Is4) ?? false;
    }
}
