/*
 * Serializable trigger sets for a hold/toggle controller: separate lists for start, cancel, toggle
 * and complete-hold triggers, plus the keys to acquire while the behaviour is active. The
 * constructor makes every list empty and sets the acquired keys to VirtualKey.None.
 */
using System.Runtime.Serialization;

using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    [DataContract(Namespace = "Tobii", Name = nameof(HoldToggleBehaviourControllerSettings))]
    public class HoldToggleBehaviourControllerSettings
        : BehaviourControllerSettingsBase
    {
        #region Properties

        [DataMember(Name = nameof(CancelTriggers))]
        public List<InputTriggerBase> CancelTriggers
        {
            get;
            set;
        }

        [DataMember(Name = nameof(StartTriggers))]
        public List<InputTriggerBase> StartTriggers
        {
            get;
            set;
        }

        [DataMember(Name = nameof(ToggleTriggers))]
        public List<InputTriggerBase> ToggleTriggers
        {
            get;
            set;
        }

        [DataMember(Name = nameof(CompleteHoldTriggers))]
        public List<InputTriggerBase> CompleteHoldTriggers
        {
            get;
            set;
        }

        [DataMember(Name = nameof(KeysToAcquireWhenActive))]
        public CompositeVirtualKey KeysToAcquireWhenActive
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// DataContract deserialization skips this constructor, so members absent from the data
        /// stay null rather than empty.
        /// </summary>
        public HoldToggleBehaviourControllerSettings()
        {
            CancelTriggers = new List<InputTriggerBase>();
            StartTriggers = new List<InputTriggerBase>();
            ToggleTriggers = new List<InputTriggerBase>();
            CompleteHoldTriggers = new List<InputTriggerBase>();
            KeysToAcquireWhenActive = new CompositeVirtualKey(VirtualKey.None);
        }

        #endregion
    }
}
