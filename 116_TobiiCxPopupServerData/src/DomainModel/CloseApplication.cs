/*
 * Data contract for an application to close, holding its id, process name and application name.
 * The base constructor can fill these from another object by snake_case name.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Tobii.Cx.Popup.Server.Data.DomainModel
{
    [Serializable]
    [DataContract]
    public partial class CloseApplication : DomainObject
    {
        public CloseApplication() { }
    
        /// <summary>
        /// Copies each readable source property named id, process_name or application_name into the
        /// matching property here.
        /// </summary>
        internal CloseApplication(Object basedOn): base(basedOn) { }
    
        #region Primitive Properties

        [PropertyTarget("id")]
        [DataMember]
        public long Id { get; set; }

        [PropertyTarget("process_name")]
        [DataMember]
        public string ProcessName { get; set; }

        [PropertyTarget("application_name")]
        [DataMember]
        public string ApplicationName { get; set; }

        #endregion
    }
}
