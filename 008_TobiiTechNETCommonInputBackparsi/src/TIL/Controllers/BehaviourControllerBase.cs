/*
 * Abstract base for controllers that read the input history and drive a stateful behaviour; it
 * holds the controller's settings and starts each controller with a fresh aggregated acquisition
 * profile for the keys that subclasses claim.
 */
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    public abstract class BehaviourControllerBase
    {
        protected BehaviourControllerBase(BehaviourControllerSettingsBase settings)
        {
            Settings = settings;
            InputAcquisitionProfile = new AggregatedInputAcquisitionProfile();
        }

        public BehaviourControllerSettingsBase Settings { get; set; }

        public AggregatedInputAcquisitionProfile InputAcquisitionProfile { get; set; }

        /// <summary>
        /// Receives the current input history; the hold controllers evaluate their triggers here
        /// and call Start, Cancel or Complete on the behaviour.
        /// </summary>
        public abstract void UpdateTriggers(StatefulBehaviourBase targetBehaviour, InputHistory inputHistory);

        /// <summary>
        /// Does nothing here; overriding controllers call it before clearing their own state.
        /// </summary>
        public virtual void Reset()
        {
        }
    }
}
