/*
 * Serializable settings holding the trigger list; InstantaneousBehaviourController completes its
 * behaviour when any trigger fires.
 */
using System.Runtime.Serialization;

using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    [DataContract(Namespace = "Tobii", Name = nameof(InstantaneousBehaviourControllerSettings))]
    public class InstantaneousBehaviourControllerSettings
        : BehaviourControllerSettingsBase
    {
        #region Properties

        [DataMember(Name = nameof(Triggers))]
        public List<InputTriggerBase> Triggers
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts empty when built in code. DataContract deserialization skips this constructor.
        /// </summary>
        public InstantaneousBehaviourControllerSettings()
        {
            Triggers = new List<InputTriggerBase>();
        }

        #endregion
    }
}
