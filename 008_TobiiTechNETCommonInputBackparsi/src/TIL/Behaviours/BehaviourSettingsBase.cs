/*
 * Serializable behaviour settings. IsActiveDefault is the resting state that a stateful behaviour
 * returns to on Cancel or Complete and leaves on Start.
 */
using System;
using System.Runtime.Serialization;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours
{
    [DataContract(Namespace = "Tobii", Name = nameof(BehaviourSettingsBase))]
    public class BehaviourSettingsBase
    {
        #region Properties

        [DataMember(Name = nameof(IsActiveDefault))]
        public Boolean IsActiveDefault
        {
            get;
            set;
        }

        #endregion
    }
}
