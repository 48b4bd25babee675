/*
 * Extends the hold pattern with a toggle. Start triggers begin the behaviour, toggle triggers flip
 * a latch and complete the behaviour on every second firing, and complete-hold triggers finish it
 * at once and clear the latch. Each update evaluates triggers in cancel, start, toggle,
 * complete-hold order, and the started flag keeps Complete from reaching the behaviour unless a
 * start came first.
 */
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    public class HoldToggleBehaviourController : BehaviourControllerBase
    {
        /// <summary>
        /// True from a start until the next cancel, complete or Reset.
        /// </summary>
        private bool _triggerCanComplete;
        /// <summary>
        /// Latch flipped by toggle triggers; while it is true the behaviour stays active after its
        /// start.
        /// </summary>
        private bool _isToggle;

        public HoldToggleBehaviourController(HoldToggleBehaviourControllerSettings settings) :
            base(settings)
        {
            TypedSettings = settings;
        }

        public HoldToggleBehaviourControllerSettings TypedSettings { get; set; }

        public override void UpdateTriggers(StatefulBehaviourBase targetBehaviour, InputHistory inputHistory)
        {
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

            foreach (var trigger in this.TypedSettings.ToggleTriggers)
            {
                if (trigger.Update(inputHistory))
                {
                    // Trace from a cleared latch: the first toggle sets it true and nothing
                    // completes, and the second sets it false and completes; a toggle with no
                    // prior start still flips the latch and releases keys, but OnComplete skips
                    // Complete.
                    _isToggle = !_isToggle;
                    if (!_isToggle)
                    {
                        this.OnComplete(targetBehaviour);
                    }
                }
            }

            foreach (var trigger in this.TypedSettings.CompleteHoldTriggers)
            {
                if (trigger.Update(inputHistory))
                {
                    // Clearing the latch first means the next toggle begins a new cycle instead of
                    // completing at once.
                    _isToggle = false;
                    this.OnComplete(targetBehaviour);
                }
            }
        }

        private void OnStart(StatefulBehaviourBase targetBehaviour)
        {
            _triggerCanComplete = true;
            foreach (var keyToAcquire in TypedSettings.KeysToAcquireWhenActive.Keys)
            {
                InputAcquisitionProfile.AcquireKey(keyToAcquire);
            }

            targetBehaviour.Start();
        }

        /// <summary>
        /// Cancel clears both flags, so the next toggle cycle starts from the beginning.
        /// </summary>
        private void OnCancel(StatefulBehaviourBase targetBehaviour)
        {
            _triggerCanComplete = false;
            _isToggle = false;
            foreach (var keyToAcquire in TypedSettings.KeysToAcquireWhenActive.Keys)
            {
                InputAcquisitionProfile.UnacquireKey(keyToAcquire);
            }

            targetBehaviour.Cancel();
        }

        private void OnComplete(StatefulBehaviourBase targetBehaviour)
        {
            foreach (var keyToAcquire in TypedSettings.KeysToAcquireWhenActive.Keys)
            {
                InputAcquisitionProfile.UnacquireKey(keyToAcquire);
            }

            //Only complete if triggers has started behaviour
            if (_triggerCanComplete)
            {
                _triggerCanComplete = false;
                targetBehaviour.Complete();
            }
        }

        public override void Reset()
        {
            base.Reset();
            _triggerCanComplete = false;
            _isToggle = false;
        }
    }
}
