using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class GenericHmdTrackerStateComponent : GenericTrackerStateComponentBase
    {
        public GenericHmdTrackerStateComponent(IStateGetter stateGetter) : base(stateGetter)
        {
            // When in a ServiceChannel system (ES1.x), the HMD tracker is always present via ServiceChannel.
            AddValueByGetter<bool>(ServiceChannelPropertyPath, _ => true);

            // Treat HMD tracker builtin
            AddValueByGetter<bool>(IsBuiltInPropertyPath, IsBuiltIn);
        }

        /// <summary>
        /// HMD trackers report the G6 hardware type, so consumers treat them the same as G6 here.
        /// </summary>
        public override string HardwareType => Tobii.EyeX.EyeTracking.StateComponents.HardwareType.G6;

        /// <summary>
        /// Eligibility requires a generation starting with "vr", ignoring case.
        /// </summary>
        protected override bool HardwareIsProperType(string generation, string model) => generation?.ToLower().StartsWith(Generation.Vr) ?? false;
    }
}
