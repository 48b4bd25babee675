/*
 * Completes the target behaviour whenever any of its triggers fires during an update, with no
 * start phase. Every trigger is updated on each pass, even after an earlier one fired. Two
 * triggers firing together call Complete twice, which in the base class has the same effect as
 * once.
 */
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    public class InstantaneousBehaviourController
        : BehaviourControllerBase
    {
        #region Properties

        public InstantaneousBehaviourControllerSettings TypedSettings
        {
            get;
            set;
        }

        #endregion

        #region Constructors
        public InstantaneousBehaviourController(InstantaneousBehaviourControllerSettings settings)
            : base(settings)
        {
            TypedSettings = settings;
        }

        #endregion

        #region Methods
        public override void UpdateTriggers(StatefulBehaviourBase targetBehaviour, InputHistory inputHistory)
        {
            foreach (var trigger in TypedSettings.Triggers)
            {
                if (trigger.Update(inputHistory))
                {
                    // The state returns to IsActiveDefault, so with default settings a behaviour
                    // that was never started stays inactive.
                    targetBehaviour.Complete();
                }
            }
        }
        #endregion
    }
}
