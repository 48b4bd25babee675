/*
 * Declares voucher settings: an on switch, a serial number text, an update interval, a startup
 * delay, a key path under SOFTWARE and a service address template. Every property is virtual and
 * keeps its value as text through the inherited accessors under its own name, and the setters
 * format with invariant culture. The parameterless constructor passes a null root to the base.
 */
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Vouchers
{
    public class VouchersSettings : SettingsBase
    {
        public VouchersSettings(): base(null)
        {
        }

        public VouchersSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        [Setting("True")]
        public virtual bool Enabled
        {
            get { return System.Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        [Setting("serial123")]
        public virtual string FakeSerialNumber
        {
            get { return System.Convert.ToString(GetPropertyValue("FakeSerialNumber")); }
            // String.ToString(IFormatProvider) returns the string unchanged; a null value throws
            // NullReferenceException before SetPropertyValue runs.
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "FakeSerialNumber"); }
        }

        /// <summary>
        /// 14400 seconds is 4 hours, a sixth of the 86400 declared for external notifications.
        /// </summary>
        [Setting("14400")]
        public virtual int UpdateIntervalS
        {
            get { return System.Convert.ToInt32(GetPropertyValue("UpdateIntervalS")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "UpdateIntervalS"); }
        }

        [Setting("120")]
        public virtual int DelayedFromStartTimeS
        {
            // 120 seconds is two minutes, the same startup delay that the external notification
            // settings declare.
            get { return System.Convert.ToInt32(GetPropertyValue("DelayedFromStartTimeS")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "DelayedFromStartTimeS"); }
        }

        [Setting("SOFTWARE\\Tobii\\Vouchers")]
        public virtual string VouchersRegKey
        {
            get { return System.Convert.ToString(GetPropertyValue("VouchersRegKey")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "VouchersRegKey"); }
        }

        /// <summary>
        /// The declared text holds a composite-format placeholder {0}, so string.Format on it needs
        /// at least one argument or throws FormatException.
        /// </summary>
        [Setting("https://voucherapi.example/voucher/v2/notifications?package={0}")]
        public virtual string ServiceUri
        {
            get { return System.Convert.ToString(GetPropertyValue("ServiceUri")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ServiceUri"); }
        }
    }
}
