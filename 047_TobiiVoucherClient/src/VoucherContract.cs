/*
 * JSON data contract for a voucher reply. It maps the keys message, link, show, iconImg and
 * campaignId onto properties and adds a reflective ToString for display.
 * DataContractJsonSerializer fills it without running the constructor.
 */
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Tobii.Voucher.Client
{
    [DataContract]
    public class VoucherContract
    {
        private PropertyInfo[] _propertyInfos;
        [DataMember(Name = "message")]
        public string Message { get; set; }
        [DataMember(Name = "link")]
        public string Link { get; set; }
        [DataMember(Name = "show")]
        public bool Show { get; set; }
        [DataMember(Name = "iconImg")]
        public string IconImg { get; set; }
        [DataMember(Name = "campaignId")]
        public string CampaignId { get; set; }

        public VoucherContract(string message, string link, bool show, string iconImg, string campaignId)
        {
            Message = message;
            Link = link;
            Show = show;
            IconImg = iconImg;
            CampaignId = campaignId;
        }

        /// <summary>
        /// Writes one Name: value line per public property, with (null) for nulls. The PropertyInfo
        /// array is cached per instance on first use, and as a field it is not printed itself.
        /// </summary>
        public override string ToString()
        {
            if (_propertyInfos == null)
            {
                _propertyInfos = GetType().GetProperties();
            }

            var sb = new StringBuilder();

            foreach (var info in _propertyInfos)
            {
                var value = info.GetValue(this, null) ?? "(null)";
                sb.AppendLine(info.Name + ": " + value);
            }

            return sb.ToString();
        }
    }
}
