using System.Runtime.Serialization;

namespace Tobii.Cx.Popup.Common.ServiceBase.Contracts
{
    /// <summary>
    /// A registered user of a device.
    /// </summary>
    [DataContract]
    public class UserInfo
    {
        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public string UniqueID { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string EMailAddress { get; set; }

        [DataMember]
        public string DeviceSerialNumber { get; set; }

        [DataMember]
        public string CultureString { get; set; }

        [DataMember]
        public bool EmailOptOut { get; set; }

        [DataMember]
        public string UserCategory { get; set; }

        [DataMember]
        public string LeadSource { get; set; }

        [DataMember]
        public string AreaOfInterest { get; set; }
    }
}
