/*
 * Serializable description of one behaviour: the controller settings that drive it, its behaviour
 * settings, and a list of nested alternative behaviours. StatefulBehaviourBase builds one
 * controller per ControllerSettings entry. The constructor starts the nested list empty and stores
 * controllerSettings as given.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours
{
    [DataContract(Namespace = "Tobii", Name = nameof(BehaviourData))]
    public class BehaviourData
    {
        /// <summary>
        /// List of nested alternative behaviours; these trigger if this behaviours fail.
        /// </summary>
        [DataMember(Name = nameof(NestedBehaviourData))]
        public List<BehaviourData> NestedBehaviourData
        {
            get;
            set;
        }

        /// <summary>
        /// Contains the triggers and time constraints for behaviour controllers
        /// </summary>
        [DataMember(Name = nameof(ControllerSettings))]
        public List<BehaviourControllerSettingsBase> ControllerSettings
        {
            get;
            set;
        }

        [DataMember(Name = nameof(Settings))]
        public BehaviourSettingsBase Settings
        {
            get;
            set;
        }

        #region Constructors

        public BehaviourData(List<BehaviourControllerSettingsBase> controllerSettings, BehaviourSettingsBase settings)
        {
            NestedBehaviourData = new List<BehaviourData>();
            ControllerSettings = controllerSettings;
            // A null argument becomes a default instance whose IsActiveDefault is false.
            // DataContract deserialization does not run this constructor, so these defaults apply
            // only to objects built in code.
            Settings = settings ?? new BehaviourSettingsBase();
        }

        #endregion
    }
}
