/*
 * Flips the target behaviour for each fired toggle trigger: Complete when it is active, otherwise
 * Start.
 */
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    public class ToggleBehaviourController
        : BehaviourControllerBase
    {
        #region Properties

        public ToggleBehaviourControllerSettings TypedSettings
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public ToggleBehaviourController(ToggleBehaviourControllerSettings settings)
            : base(settings)
        {
            TypedSettings = settings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Start and Complete set IsActive relative to IsActiveDefault, so the effect of a flip
        /// depends on that default.
        /// </summary>
        private static void Toggle(StatefulBehaviourBase targetBehaviour)
        {
            if (targetBehaviour.IsActive)
            {
                targetBehaviour.Complete();
            }
            else
            {
                targetBehaviour.Start();
            }
        }

        public override void UpdateTriggers(StatefulBehaviourBase targetBehaviour, InputHistory inputHistory)
        {
            foreach (var trigger in TypedSettings.ToggleTriggers)
            {
                // Each fired trigger toggles once. With the default false, two triggers firing in
                // one update go off, on, off and cancel out.
                if (trigger.Update(inputHistory))
                {
                    Toggle(targetBehaviour);
                }
            }
        }
        #endregion
    }

}
