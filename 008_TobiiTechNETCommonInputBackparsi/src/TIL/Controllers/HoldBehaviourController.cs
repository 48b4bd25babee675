/*
 * Drives a behaviour from three trigger lists: cancel, start and complete, evaluated in that order
 * on each update. A start sets the started flag, acquires the configured keys and starts the
 * behaviour. Cancel and complete both release those keys, but Complete reaches the behaviour only
 * when a start has been seen since the last cancel, complete or Reset.
 */
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    public class HoldBehaviourController : BehaviourControllerBase
    {
        /// <summary>
        /// True between a start and the next cancel, complete or Reset; OnComplete checks it before
        /// completing.
        /// </summary>
        private bool _triggerComplete;

        public HoldBehaviourController(HoldBehaviourControllerSettings settings) :
            base(settings)
        {
            TypedSettings = settings;
        }

        public HoldBehaviourControllerSettings TypedSettings { get; set; }

        public override void UpdateTriggers(StatefulBehaviourBase targetBehaviour, InputHistory inputHistory)
        {
            // Update runs on every trigger in every list on each pass, even after another trigger
            // has fired, and each firing trigger calls its handler; because cancel is checked
            // first, a cancel and a start in the same update leave the behaviour started.
            foreach (var trigger in this.TypedSettings.CancelTriggers)
            {
                if (trigger.Update(inputHistory))
                {
                    this.OnCancel(targetBehaviour);
                }
            }

            foreach (var trigger in this.TypedSettings.StartTriggers)
            {
                if (trigger.Update(inputHistory))
                {
                    this.OnStart(targetBehaviour);
                }
            }

            foreach (var trigger in this.TypedSettings.CompleteTriggers)
            {
                if (trigger.Update(inputHistory))
                {
                    this.OnComplete(targetBehaviour);
                }
            }
        }

        private void OnStart(StatefulBehaviourBase targetBehaviour)
        {
            _triggerComplete = true;
            foreach (var keyToAcquire in TypedSettings.KeysToAcquireWhenActive.Keys)
            {
                InputAcquisitionProfile.AcquireKey(keyToAcquire);
            }

            targetBehaviour.Start();
        }

        private void OnCancel(StatefulBehaviourBase targetBehaviour)
        {
            _triggerComplete = false;
            foreach (var keyToAcquire in TypedSettings.KeysToAcquireWhenActive.Keys)
            {
                InputAcquisitionProfile.UnacquireKey(keyToAcquire);
            }

            targetBehaviour.Cancel();
        }

        private void OnComplete(StatefulBehaviourBase targetBehaviour)
        {
            // Keys are released even when no start was seen, so a complete trigger on its own
            // still releases them.
            foreach (var keyToAcquire in TypedSettings.KeysToAcquireWhenActive.Keys)
            {
                InputAcquisitionProfile.UnacquireKey(keyToAcquire);
            }
            
            //Only Complete if previous trigger has started
            if (_triggerComplete)
            {
                _triggerComplete = false; 
                targetBehaviour.Complete();
            }
        }

        /// <summary>
        /// Clears only the started flag; acquired keys and the behaviour are left as they are.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _triggerComplete = false;
        }
    }
}
