/*
 * Data-contract settings for the hold controller: the start, complete and cancel trigger lists and
 * the keys to acquire while the hold is active.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    [DataContract(Namespace = "Tobii", Name = "HoldBehaviourControllerSettings")]
    public class HoldBehaviourControllerSettings : BehaviourControllerSettingsBase
    {
        /// <summary>
        /// Starts with three empty lists and a key set built from NONE, so a controller using the
        /// defaults has no triggers to evaluate.
        /// </summary>
        public HoldBehaviourControllerSettings()
        {
            this.CancelTriggers = new List<InputTriggerBase>();
            this.StartTriggers = new List<InputTriggerBase>();
            this.CompleteTriggers = new List<InputTriggerBase>();
            this.KeysToAcquireWhenActive = new CompositeVirtualKey(VirtualKey.NONE);
        }

        [DataMember(Name = "CancelTriggers")]
        public List<InputTriggerBase> CancelTriggers { get; set; }

        [DataMember(Name = "StartTriggers")]
        public List<InputTriggerBase> StartTriggers { get; set; }

        [DataMember(Name = "CompleteTriggers")]
        public List<InputTriggerBase> CompleteTriggers { get; set; }

        [DataMember(Name = "KeysToAcquireWhenActive")]
        public CompositeVirtualKey KeysToAcquireWhenActive { get; set; }
    }
}
