/*
 * Records one software-update log message for a unit serial number and client version. `Add`
 * writes it to the database as a new row.
 */
using System;
using System.Runtime.Serialization;
using Tobii.Cx.Popup.Server.Data.EntityFramework;

namespace Tobii.Cx.Popup.Server.Data.DomainModel
{
    [Serializable]
    [DataContract]
    public class SoftwareUpdateLogItem : DomainObject
    {
        public SoftwareUpdateLogItem() { }

        /// <summary>
        /// `Timestamp` and `Address` are not set here; `Add` ignores `Timestamp` anyway.
        /// </summary>
        public SoftwareUpdateLogItem(string serialNumber, string clientVersion, string text)
        {
            UnitSerialNumber = serialNumber;
            ClientVersion = clientVersion;
            Text=text;
        }

        internal SoftwareUpdateLogItem(object basedOn) : base(basedOn) { }

        [PropertyTarget("id")]
        [DataMember]
        public long Id { get; set; }

        [PropertyTarget("unit_serial_number")]
        [DataMember]
        public string UnitSerialNumber { get; set; }

        [PropertyTarget("timestamp")]
        [DataMember]
        public DateTime Timestamp { get; set; }

        [PropertyTarget("client_version")]
        [DataMember]
        public string ClientVersion { get; set; }

        [PropertyTarget("text")]
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// Has no `DataMember`, so it is not part of the data contract and must be set on this
        /// object before `Add`.
        /// </summary>
        [PropertyTarget("address")]
        public string Address { get; set; }

        /// <summary>
        /// Opens a new database context, creates a row with id 0 and a timestamp of the local
        /// `DateTime.Now`, copies the four text fields and saves at once. The object's own `Id` and
        /// `Timestamp` are not written, and `Id` is not updated with the stored key.
        /// </summary>
        public void Add()
        {
            var entities = new tobiisoftwareupdateEntities();
            var item = software_update_log.Createsoftware_update_log(0, DateTime.Now);
            item.client_version = ClientVersion;
            item.text = Text;
            item.unit_serial_number = UnitSerialNumber;
            item.address = Address;
            entities.AddTosoftware_update_log(item);
            entities.SaveChanges();
        }

    }
}
