/*
 * Data contract for one command with its arguments, an optional order and a wait-for-exit flag.
 * The public constructor copies values from any object whose property names match the
 * PropertyTarget names.
 */
using System;
using System.Runtime.Serialization;

namespace Tobii.Cx.Popup.Server.Data.DomainModel
{
    [DataContract]
    public partial class InstallSupportCommand : DomainObject
    {
        #region Constructors
        
        public InstallSupportCommand() { }

        /// <summary>
        /// A version_before_install_command entity, for example, fills all five properties, because
        /// its property names equal these targets.
        /// </summary>
        public InstallSupportCommand(Object basedOn): base(basedOn) { }
        
        #endregion

        #region Primitive Properties
        
        [PropertyTarget("id")]
        [DataMember]
        public long Id { get; set; }

        [PropertyTarget("command")]
        [DataMember]
        public string Command { get; set; }

        [PropertyTarget("arguments")]
        [DataMember]
        public string Arguments { get; set; }

        [PropertyTarget("order")]
        [DataMember]
        public int? Order { get; set; }

        [PropertyTarget("wait_for_exit")]
        [DataMember]
        public bool WaitForExit { get; set; }

        #endregion
    }
}
