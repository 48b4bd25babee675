/*
 * Declares external notification settings: an on switch, an update interval, a startup delay, a
 * key path under SOFTWARE and a service address. Each virtual property reads and writes its value
 * as text through the inherited GetPropertyValue and SetPropertyValue under its own name, and the
 * setters format with invariant culture. The parameterless constructor passes a null root to the
 * base.
 */
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class ExternalNotificationsSettings : SettingsBase
    {
        public ExternalNotificationsSettings(): base(null)
        {
        }

        public ExternalNotificationsSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        [Setting("True")]
        public virtual bool Enabled
        {
            get { return System.Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        /// <summary>
        /// 86400 seconds is 24 hours; Convert.ToInt32 in the getter returns 0 if the stored text is
        /// null.
        /// </summary>
        [Setting("86400")]
        public virtual int UpdateIntervalS
        {
            get { return System.Convert.ToInt32(GetPropertyValue("UpdateIntervalS")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "UpdateIntervalS"); }
        }

        [Setting("SOFTWARE\\Tobii\\ExternalNotifications")]
        public virtual string ExternalNotificationsRegKey
        {
            get { return System.Convert.ToString(GetPropertyValue("ExternalNotificationsRegKey")); }
            // String.ToString(IFormatProvider) returns the same string, so the culture argument
            // changes nothing; a null value throws NullReferenceException here.
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ExternalNotificationsRegKey"); }
        }

        [Setting("120")]
        public virtual int DelayedFromStartTimeS
        {
            get { return System.Convert.ToInt32(GetPropertyValue("DelayedFromStartTimeS")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "DelayedFromStartTimeS"); }
        }

        /// <summary>
        /// The declared text is empty, and Convert.ToString passes stored text through unchanged.
        /// </summary>
        [Setting("")]
        public virtual string ServiceUri
        {
            get { return System.Convert.ToString(GetPropertyValue("ServiceUri")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ServiceUri"); }
        }
    }
}
