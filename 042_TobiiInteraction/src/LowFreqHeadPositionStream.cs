/*
 * Stream over a LowFreqHeadPositionBehavior. It passes the behavior and the enabled flag to the
 * base class, then installs the given action as the behavior's subscriber-change hook.
 */
using System;

namespace Tobii.Interaction
{
    public class LowFreqHeadPositionStream : DataStreamBase<LowFreqHeadPositionBehavior, LowFreqHeadPositionData>
    {
        #region Constructors
        public LowFreqHeadPositionStream(LowFreqHeadPositionBehavior lowFreqHeadPositionBehavior, Action hasSubscribersChanged, bool enabled) : base(lowFreqHeadPositionBehavior, enabled)
        {
            ((ISubscriberAwareObservable)lowFreqHeadPositionBehavior).HasSubscribersChanged = hasSubscribersChanged;
        }
        #endregion
    }
}
