/*
 * Common base for behaviours. It holds the BehaviourData and exposes an aggregated acquisition
 * profile as InputAcquisitionProfile; StatefulBehaviourBase adds one child profile per controller
 * to it. Subclasses must implement Update, and mouse moves are ignored unless NewMouseMove is
 * overridden.
 */
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Input.Mouse;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours
{
    public abstract class BehaviourBase
        : DisposableBase
        , IBehaviour
    {
        protected Acquisition.AggregatedInputAcquisitionProfile AggregatedInputAcquisitionProfile;

        public BehaviourData Data
        {
            get;
            set;
        }

        public IInputAcquisitionProfile InputAcquisitionProfile
        {
            get;
            set;
        }

        protected BehaviourBase(BehaviourData data)
        {
            Data = data;
            AggregatedInputAcquisitionProfile = new Acquisition.AggregatedInputAcquisitionProfile();
            // The property starts as the aggregate, so child profiles added later show through it
            // unless the property is reassigned.
            InputAcquisitionProfile = AggregatedInputAcquisitionProfile;
        }

        public virtual void NewMouseMove(MouseMoveData mouseMoveData)
        {
        }

        public abstract void Update(InputHistory inputHistory);
    }
}
