/*
 * Holds one alternative display name for a software product. `Software.LoadDisplayNames` creates
 * these, and `Software.AllNames` merges their names with the product name.
 */
using System;
using System.Runtime.Serialization;

namespace Tobii.Cx.Popup.Server.Data.DomainModel
{
    [Serializable]
    [DataContract]
    public class SoftwareDisplayName: DomainObject
    {
        public SoftwareDisplayName() { }

        internal SoftwareDisplayName(object basedOn): base(basedOn) { }

        [PropertyTarget("id")]
        [DataMember]
        public long Id { get; set; }

        [PropertyTarget("display_name")]
        [DataMember]
        public string Name { get; set; }


    }
}
