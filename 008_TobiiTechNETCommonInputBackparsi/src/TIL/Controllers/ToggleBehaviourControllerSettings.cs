/*
 * Serializable settings holding the toggle trigger list; each trigger that fires flips the
 * behaviour once.
 */
using System.Runtime.Serialization;

using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    [DataContract(Namespace = "Tobii", Name = nameof(ToggleBehaviourControllerSettings))]
    public class ToggleBehaviourControllerSettings
        : BehaviourControllerSettingsBase
    {
        #region Properties

        [DataMember(Name = nameof(ToggleTriggers))]
        public List<InputTriggerBase> ToggleTriggers
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts empty when built in code. DataContract deserialization skips this constructor.
        /// </summary>
        public ToggleBehaviourControllerSettings()
        {
            ToggleTriggers = new List<InputTriggerBase>();
        }

        #endregion
    }
}
