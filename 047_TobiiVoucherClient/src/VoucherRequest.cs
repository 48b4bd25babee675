/*
 * Holds the five device strings that ScrambleStringBuilder reads. Each must be non-null before
 * scrambling because its length and characters are read directly; an empty string contributes 00
 * to the header and no characters to the packet.
 */
#region


#endregion

namespace Tobii.Voucher.Client
{
    public class VoucherRequest
    {
        public string ETSerialNumber { get; set; }
        public string ServiceTag { get; set; }
        public string Manufacturer { get; set; }
        public string Platform { get; set; }
        public string SubPlatform { get; set; }

        public VoucherRequest()
        {
        }

        public VoucherRequest(string serialNumber, string serviceTag, string manufacturer, string platform, string subPlatform)
        {
            ETSerialNumber = serialNumber;
            ServiceTag = serviceTag;
            Manufacturer = manufacturer;
            Platform = platform;
            SubPlatform = subPlatform;
        }
    }
}
