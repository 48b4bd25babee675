/*
 * Claims trackers whose lowercased generation string starts with the Is3 token. It publishes the
 * H5 hardware type and derives the built-in flag from the tracker's integration type.
 */
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    // ReSharper disable once InconsistentNaming
    public class GenericH5TrackerStateComponent : GenericTrackerStateComponentBase
    {
        public GenericH5TrackerStateComponent(IStateGetter stateGetter) : base(stateGetter)
        {
            AddValueByGetter<bool>(IsBuiltInPropertyPath, IsBuiltIn);
        }

        public override string HardwareType => Tobii.EyeX.EyeTracking.StateComponents.HardwareType.H5;

        /// <summary>
        /// A null generation gives false rather than throwing.
        /// </summary>
        protected override bool HardwareIsProperType(string generation, string model) => generation?.ToLowerInvariant().StartsWith(Generation.Is3) ?? false;
    }
}
