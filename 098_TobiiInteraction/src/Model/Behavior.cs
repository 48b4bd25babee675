using System;
using Tobii.EyeX.Client;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction.Model
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    /// <summary>
    /// A behavior of an interactor (its parameters) or of an interaction event (the event's data). Each
    /// TryGet returns false when the behavior does not carry that kind of data.
    /// </summary>
    public class Behavior : InteractionObject<Behavior>, IBehavior, Tobii.EyeX.Framework.IBehavior
    {
        internal Behavior(Context context, IntPtr hBehavior) : base(context, hBehavior)
        {
        }

        public BehaviorType BehaviorType
        {
            get
            {
                BehaviorType behaviorType;
                EyeX.GetBehaviorType(this, out behaviorType).Validate();
                return behaviorType;
            }
        }

        /// <summary>
        /// The behavior's data bag (its "Data" property), or null.
        /// </summary>
        public InteractionObject Data
        {
            get { return GetPropertyValue<InteractionObject>(Literals.Data); }
        }

        IPropertyBag Tobii.EyeX.Framework.IBehavior.Data
        {
            get { return Data; }
        }

        public void SetActivatableParams(ref ActivatableParams parameters) => EyeX.SetActivatableBehaviorParams(this, ref parameters).Validate();
        public bool TryGetActivatableParams(out ActivatableParams parameters) => EyeX.GetActivatableBehaviorParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetActivatableEventType(out ActivatableEventType eventType) => EyeX.GetActivatableEventType(this, out eventType).Validate(ResultCode.NotFound);
        public bool TryGetActivationFocusChangedEventParams(out ActivationFocusChangedEventParams parameters) => EyeX.GetActivationFocusChangedEventParams(this, out parameters).Validate(ResultCode.NotFound);

        public void SetGazeAwareParams(ref GazeAwareParams parameters) => EyeX.SetGazeAwareBehaviorParams(this, ref parameters).Validate();
        public bool TryGetGazeAwareParams(out GazeAwareParams parameters) => EyeX.GetGazeAwareBehaviorParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetGazeAwareEventParams(out GazeAwareEventParams parameters) => EyeX.GetGazeAwareBehaviorEventParams(this, out parameters).Validate(ResultCode.NotFound);

        public void SetFixationDataParams(ref FixationDataParams parameters) => EyeX.SetFixationDataBehaviorParams(this, ref parameters).Validate();
        public bool TryGetFixationParams(out FixationDataParams parameters) => EyeX.GetFixationDataBehaviorParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetFixationDataEventParams(out FixationDataEventParams parameters) => EyeX.GetFixationDataEventParams(this, out parameters).Validate(ResultCode.NotFound);

        public void SetGazePointDataParams(ref GazePointDataParams parameters) => EyeX.SetGazePointDataBehaviorParams(this, ref parameters).Validate();
        public bool TryGetGazePointParams(out GazePointDataParams parameters) => EyeX.GetGazePointDataBehaviorParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetGazePointDataEventParams(out GazePointDataEventParams parameters) => EyeX.GetGazePointDataEventParams(this, out parameters).Validate(ResultCode.NotFound);

        public bool TryGetEyePositionDataEventParams(out EyePositionDataEventParams parameters) => EyeX.GetEyePositionDataEventParams(this, out parameters).Validate(ResultCode.NotFound);

        public void SetPannableParams(ref PannableParams parameters) => EyeX.SetPannableBehaviorParams(this, ref parameters).Validate();
        public bool TryGetPannableParams(out PannableParams parameters) => EyeX.GetPannableBehaviorParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetPannableEventType(out PannableEventType eventType) => EyeX.GetPannableEventType(this, out eventType).Validate(ResultCode.NotFound);
        public bool TryGetPannablePanEventParams(out PannablePanEventParams parameters) => EyeX.GetPannablePanEventParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetPannableStepEventParams(out PannableStepEventParams parameters) => EyeX.GetPannableStepEventParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetPannableHandsFreeEventParams(out PannableHandsFreeEventParams parameters) => EyeX.GetPannableHandsFreeEventParams(this, out parameters).Validate(ResultCode.NotFound);

        public bool TryGetBehaviorEventTimestamp(out double timestamp) => EyeX.GetBehaviorEventTimestamp(this, out timestamp).Validate(ResultCode.NotFound);

        public void SetVirtualWindowBehaviorParams(ref VirtualWindowParams parameters) => EyeX.SetVirtualWindowBehaviorParams(this, ref parameters).Validate();
        public bool TryGetVirtualWindowBehaviorParams(out VirtualWindowParams parameters) => EyeX.GetVirtualWindowBehaviorParams(this, out parameters).Validate(ResultCode.NotFound);

        public bool TryGetHeadPositionBehaviorParams(out HeadPoseDataEventParams parameters) => EyeX.GetHeadPoseDataEventParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetLowFreqHeadPoseBehaviorParams(out LowFreqHeadPoseDataEventParams parameters) => EyeX.GetLowFreqHeadPoseDataEventParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetLowFreqHeadPositionBehaviorParams(out LowFreqHeadPositionDataEventParams parameters) => EyeX.GetLowFreqHeadPositionDataEventParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetLowFreqHeadRotationBehaviorParams(out LowFreqHeadRotationDataEventParams parameters) => EyeX.GetLowFreqHeadRotationDataEventParams(this, out parameters).Validate(ResultCode.NotFound);
        public bool TryGetMultipleFacesBehaviorParams(out MultipleFacesDataEventParams parameters) => EyeX.GetMultipleFacesDataEventParams(this, out parameters).Validate(ResultCode.NotFound);
    }
}
