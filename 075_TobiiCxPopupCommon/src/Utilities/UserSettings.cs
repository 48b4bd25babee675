/*
 * Stores per-user preferences and registration details as string values in the current user's
 * registry and exposes each one as a typed property. Four registry helpers are created lazily on
 * first use. Three sit under sub-keys supplied by the name provider, one under the Windows Run
 * key, and any of them can be replaced through its setter. Most getters read the registry on every
 * call and turn an unset or unparseable value into a default such as false, zero or an empty
 * string. Setters write invariant-culture text. ToUserInfo gathers the registration values into
 * one object and stores a lasting unique ID the first time none exists.
 */
using Microsoft.Win32;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;
using System;
using System.Globalization;
using System.Windows;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public class UserSettings
    {
        /// <summary>
        /// These strings are the registry value names themselves, so renaming one leaves values
        /// already written under the old name unread.
        /// </summary>
        private const string LastTimeUpdatesWereFoundValueName = "LastTimeUpdatesWereFound";
        private const string AutomaticUpdatesEnabledValueName = "UpdateNotifierEnabled";
        private const string AskMeLaterAboutUpdateNotifierValueName = "AskMeLaterAboutUpdateNotifier";
        private const string AskMeLaterAboutVipUserRegistrationValueName = "AskMeLaterAboutVipUserRegistration";
        private const string AskMeLaterValueName = "AskMeLater";
        private const string VipUserIdValueName = "ID";
        private const string VipGuid = "GUID";
        private const string VipUserFirstNameValueName = "FirstName";
        private const string VipUserLastNameValueName = "LastName";
        private const string VipUserEmailValueName = "EMailAddress";
        private const string VipUserCategoryValueName = "UserCategory";
        private const string UnableToSendVipUserRegistrationValueName = "UnableToSendVipUserRegistration";
        private const string DeviceSerialValueName = "DeviceSerial";
        private const string CultureStringValueName = "CultureString";
        private const string EmailOptOut = "EmailOptOut";
        private const string FirstUse = "FirstUse";
        private const string LeadSourceValueName = "Source";
        private const string AreaOfInterestValueName = "AreaOfInterest";

        /// <summary>
        /// Relative to HKEY_CURRENT_USER, this is the Windows per-user Run key. A value here named
        /// after the product makes Windows launch the stored command when the user signs in.
        /// </summary>
        private const string WelcomeGuideAutoStartRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        private readonly INameProvider _nameProvider;

        /// <summary>
        /// Each helper stays null until its property is first read, which then creates a default
        /// helper. A null assigned through a setter is replaced the same way on the next read.
        /// </summary>
        private IRegistryHelper _registryWelcomeGuide;
        private IRegistryHelper _registryWelcomeGuideAutoStart;
        private IRegistryHelper _registryUpdateNotifier;
        private IRegistryHelper _registryVip;

        /// <summary>
        /// Cached path to the guide's executable. It is filled from the machine-wide setting on
        /// first read unless a value was assigned first.
        /// </summary>
        private string _welcomeGuideExecutableLocation;

        public UserSettings(INameProvider nameProvider)
        {
            _nameProvider = nameProvider;
        }

        public IRegistryHelper RegistryWelcomeGuide
        {
            get { return _registryWelcomeGuide ?? (_registryWelcomeGuide = new RegistryHelper(RegistryHive.CurrentUser, _nameProvider.RegistrySubKeyWelcomeGuide)); }
            set { _registryWelcomeGuide = value; }
        }

        public IRegistryHelper RegistryWelcomeGuideAutoStart
        {
            // Unlike the other three helpers, this sub-key is fixed rather than taken from the
            // name provider.
            get { return _registryWelcomeGuideAutoStart ?? (_registryWelcomeGuideAutoStart = new RegistryHelper(RegistryHive.CurrentUser, WelcomeGuideAutoStartRegistryKey)); }
            set { _registryWelcomeGuideAutoStart = value; }
        }

        public IRegistryHelper RegistryUpdateNotifier
        {
            get { return _registryUpdateNotifier ?? (_registryUpdateNotifier = new RegistryHelper(RegistryHive.CurrentUser, _nameProvider.RegistrySubKeyUpdateNotifier)); }
            set { _registryUpdateNotifier = value; }
        }

        public IRegistryHelper RegistryVip
        {
            get { return _registryVip ?? (_registryVip = new RegistryHelper(RegistryHive.CurrentUser, _nameProvider.RegistrySubKeyVip)); }
            set { _registryVip = value; }
        }

        public DateTime UpdateNotifierLastTimeUpdateFound
        {
            get
            {
                DateTime time;
                // A null or unparseable value leaves time at default(DateTime), so an unset record
                // reads as DateTime.MinValue.
                DateTime.TryParse(RegistryUpdateNotifier.ReadKey(LastTimeUpdatesWereFoundValueName), out time);
                return time;
            }
            // Written with a fixed, zero-padded 24-hour pattern and invariant culture, so the
            // stored text does not depend on the user's locale.
            set { RegistryUpdateNotifier.WriteKey(LastTimeUpdatesWereFoundValueName, value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Held only in memory on this instance. Unlike its neighbours, it is never written to the
        /// registry.
        /// </summary>
        public bool ActivateCustomerExperienceImprovementProgram { get; set; }

        public bool AutomaticUpdatesEnabled
        {
            get
            {
                var result = false;
                var keyValue = RegistryUpdateNotifier.ReadKey(AutomaticUpdatesEnabledValueName);
                // The empty check only skips parsing. bool.TryParse would give false for null or
                // empty text anyway.
                if (!string.IsNullOrEmpty(keyValue))
                {
                    bool.TryParse(keyValue, out result);
                }
                return result;
            }
            // bool.ToString gives True or False, which bool.TryParse reads back without regard to
            // case.
            set { RegistryUpdateNotifier.WriteKey(AutomaticUpdatesEnabledValueName, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public bool AskMeLaterAboutUpdateNotifier
        {
            get
            {
                bool result;
                // Stored under the welcome-guide key rather than the update-notifier key. An unset
                // or unparseable value reads as false.
                bool.TryParse(RegistryWelcomeGuide.ReadKey(AskMeLaterAboutUpdateNotifierValueName), out result);
                return result;
            }
            set { RegistryWelcomeGuide.WriteKey(AskMeLaterAboutUpdateNotifierValueName, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public bool AskMeLaterAboutVipUserRegistration
        {
            get
            {
                bool result;
                bool.TryParse(RegistryWelcomeGuide.ReadKey(AskMeLaterAboutVipUserRegistrationValueName), out result);
                return result;
            }
            set { RegistryWelcomeGuide.WriteKey(AskMeLaterAboutVipUserRegistrationValueName, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public bool AskMeLater
        {
            get
            {
                bool result;
                // False here cannot tell a stored False from no value at all; HasAskMeLater makes
                // that distinction.
                bool.TryParse(RegistryWelcomeGuide.ReadKey(AskMeLaterValueName), out result);
                return result;
            }
            set { RegistryWelcomeGuide.WriteKey(AskMeLaterValueName, value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// True once any value has been written, even False, with a null read taken as absent.
        /// </summary>
        public bool HasAskMeLater => (RegistryWelcomeGuide.ReadKey(AskMeLaterValueName) != null);

        public long VipUserID
        {
            get
            {
                long result;
                // An unset or non-numeric value yields 0.
                long.TryParse(RegistryVip.ReadKey(VipUserIdValueName), out result);
                return result;
            }
            set { RegistryVip.WriteKey(VipUserIdValueName, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public string VipUniqueID
        {
            // A null read becomes empty, so callers never get null. ToUserInfo relies on the empty
            // case to decide when to generate an ID.
            get { return RegistryVip.ReadKey(VipGuid) ?? string.Empty; }
            set { RegistryVip.WriteKey(VipGuid, value); }
        }

        public string VipUserFirstName
        {
            get { return RegistryVip.ReadKey(VipUserFirstNameValueName) ?? string.Empty; }
            set { RegistryVip.WriteKey(VipUserFirstNameValueName, value); }
        }

        public string VipUserLastName
        {
            get { return RegistryVip.ReadKey(VipUserLastNameValueName) ?? string.Empty; }
            set { RegistryVip.WriteKey(VipUserLastNameValueName, value); }
        }

        public string VipUserEMailAddress
        {
            get { return RegistryVip.ReadKey(VipUserEmailValueName) ?? string.Empty; }
            set { RegistryVip.WriteKey(VipUserEmailValueName, value); }
        }

        public string VipUserCategory
        {
            get { return RegistryVip.ReadKey(VipUserCategoryValueName) ?? string.Empty; }
            set { RegistryVip.WriteKey(VipUserCategoryValueName, value); }
        }

        public bool UnableToSendVipUserRegistration
        {
            get
            {
                bool result;
                bool.TryParse(RegistryVip.ReadKey(UnableToSendVipUserRegistrationValueName), out result);
                return result;
            }
            set { RegistryVip.WriteKey(UnableToSendVipUserRegistrationValueName, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public bool HasOptedOutOfEmail
        {
            get
            {
                var result = true; // Note: User preference defaults to opting out of email.
                var keyValue = RegistryVip.ReadKey(EmailOptOut);
                // With the true default, only a null or empty value keeps the opt-out. Other text
                // is parsed, and unparseable text such as yes makes TryParse set result to false,
                // so it reads as opted in.
                if (!string.IsNullOrEmpty(keyValue))
                {
                    bool.TryParse(keyValue, out result);
                }
                return result;
            }
            set { RegistryVip.WriteKey(EmailOptOut, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public string DeviceSerial
        {
            get
            {
                return RegistryVip.ReadKey(DeviceSerialValueName) ?? string.Empty;
            }
            set
            {
                // Null or empty input is ignored, so this property cannot clear a stored serial.
                if (!string.IsNullOrEmpty(value))
                {
                    RegistryVip.WriteKey(DeviceSerialValueName, value);
                }
            }
        }

        public string CultureString
        {
            get { return RegistryVip.ReadKey(CultureStringValueName) ?? string.Empty; }
            set { RegistryVip.WriteKey(CultureStringValueName, value); }
        }

        public bool WelcomeGuideAutoStart
        {
            // Enabled means the Run key holds a non-empty value named after the product. The
            // stored path itself is not checked.
            get { return !string.IsNullOrEmpty(RegistryWelcomeGuideAutoStart.ReadKey(_nameProvider.WelcomeGuideProductName)); }
            set
            {
                if (value)
                {
                    // The path comes from WelcomeGuideExecutableLocation, so the first enable may
                    // trigger a read of the machine-wide guide setting.
                    RegistryWelcomeGuideAutoStart.WriteKey(_nameProvider.WelcomeGuideProductName, WelcomeGuideExecutableLocation);
                }
                else
                {
                    // Disabling removes the value entirely rather than writing an empty string,
                    // which keeps the getter's emptiness test consistent.
                    RegistryWelcomeGuideAutoStart.DeleteKey(_nameProvider.WelcomeGuideProductName);
                }
            }
        }

        public string WelcomeGuideExecutableLocation
        {
            // On first read this asks a new WelcomeGuideSettings for the path stored under
            // HKEY_LOCAL_MACHINE and caches it. A null result is not cached, so it is read again
            // on the next access. The getter is private and is used only by WelcomeGuideAutoStart.
            private get { return _welcomeGuideExecutableLocation ?? (_welcomeGuideExecutableLocation = new WelcomeGuideSettings(_nameProvider).ExecutableLocation); }
            set { _welcomeGuideExecutableLocation = value; }
        }

        public string WelcomeGuideFirstUse
        {
            get { return RegistryWelcomeGuide.ReadKey(FirstUse) ?? string.Empty; }
            set { RegistryWelcomeGuide.WriteKey(FirstUse, value); }
        }

        public string AreaOfInterest
        {
            get { return RegistryVip.ReadKey(AreaOfInterestValueName) ?? string.Empty; }
            set { RegistryVip.WriteKey(AreaOfInterestValueName, value); }
        }

        public string LeadSource
        {
            get { return RegistryVip.ReadKey(LeadSourceValueName) ?? string.Empty; }
            set { RegistryVip.WriteKey(LeadSourceValueName, value); }
        }

        /// <summary>
        /// Each property access below is a separate registry read, so the object is assembled one
        /// value at a time.
        /// </summary>
        public UserInfo ToUserInfo()
        {
            var userInfo = new UserInfo
            {
                ID = VipUserID,
                FirstName = VipUserFirstName,
                LastName = VipUserLastName,
                EMailAddress = VipUserEMailAddress,
                DeviceSerialNumber = DeviceSerial,
                CultureString = CultureString,
                EmailOptOut = HasOptedOutOfEmail,
                UserCategory = VipUserCategory,
                LeadSource = LeadSource,
                AreaOfInterest = AreaOfInterest,
                UniqueID = VipUniqueID
            };

            // When no unique ID is stored, a fresh GUID is written back before returning. Later
            // calls and later sessions then reuse the same ID, which means the first call writes
            // to the registry.
            if (string.IsNullOrEmpty(userInfo.UniqueID))
            {
                var guid = Guid.NewGuid().ToString();
                VipUniqueID = guid;
                userInfo.UniqueID = guid;
            }
            return userInfo;
        }
    }
}
