/*
 * Stream over a MultipleFacesBehavior that installs the given subscriber-change hook on the
 * behavior. It also offers a fluent way to observe samples as plain values.
 */
using System;

namespace Tobii.Interaction
{
    public class MultipleFacesStream : DataStreamBase<MultipleFacesBehavior, MultipleFacesData>
    {
        #region Constructors
        public MultipleFacesStream(MultipleFacesBehavior multipleFacesBehavior, Action hasSubscribersChanged, bool enabled) : base(multipleFacesBehavior, enabled)
        {
            ((ISubscriberAwareObservable)multipleFacesBehavior).HasSubscribersChanged = hasSubscribersChanged;
        }
        #endregion

        /// <summary>
        /// Adds an observer that unpacks each sample into its params timestamp (not
        /// EngineTimestamp), face count and the two-slot position array. It returns this stream so
        /// calls can be chained.
        /// </summary>
        public MultipleFacesStream MultipleFaces(Action<double, uint, Vector3[]> action)
        {
            AddActionObserver((id, data) => action(data.Timestamp, data.FaceCount, data.DetectedFacePositions));
            return this;
        }
    }
}
