using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// Provides type, integration and service channel values on the presence of Tobii Lite Eye Trackers.
    /// </summary>
    public class LiteTrackerStateComponent : GenericTrackerStateComponentBase
    {
        /// <summary>
        /// Always true, so a Lite tracker always reports a service channel.
        /// </summary>
        public bool ServiceChannel => true;

        public LiteTrackerStateComponent(IStateGetter stateGetter)
            : base(stateGetter)
        {
            AddValueByGetter<bool>(ServiceChannelPropertyPath, _ => ServiceChannel);
            // EyeXLite always is HMD.
            AddValueByGetter<bool>(IsBuiltInPropertyPath, _ => true);
        }

        public override string HardwareType => Tobii.EyeX.EyeTracking.StateComponents.HardwareType.EyeXLite;

        protected override bool HardwareIsProperType(string generation, string model)
        {
            // A null generation is never eligible. The comparison ignores case because the input
            // is lowercased.
            return generation?.ToLowerInvariant().StartsWith(Generation.EyeXLite) ?? false;
        }
    }
}
