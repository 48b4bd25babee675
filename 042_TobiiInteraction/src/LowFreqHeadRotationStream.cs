/*
 * Stream over a LowFreqHeadRotationBehavior. It hands the behavior and the enabled flag to the
 * base class and sets the supplied action as the behavior's subscriber-change hook.
 */
using System;

namespace Tobii.Interaction
{
    public class LowFreqHeadRotationStream : DataStreamBase<LowFreqHeadRotationBehavior, LowFreqHeadRotationData>
    {
        #region Constructors
        public LowFreqHeadRotationStream(LowFreqHeadRotationBehavior lowFreqHeadRotationBehavior, Action hasSubscribersChanged, bool enabled) : base(lowFreqHeadRotationBehavior, enabled)
        {
            ((ISubscriberAwareObservable)lowFreqHeadRotationBehavior).HasSubscribersChanged = hasSubscribersChanged;
        }
        #endregion
    }
}
