/*
 * Collects feature licenses stored as string registry values under the Featurelicense subkey of
 * each service key in HKEY_LOCAL_MACHINE whose name contains RegistrySubKeyFilter. Each public
 * method opens its own RegistryHelper rooted at the services key, lists and filters its children,
 * and builds the path "services\child\Featurelicense" for ReadAllStringKeys, which also pulls in
 * string values from nested subkeys. The two read methods merge results across services, keeping
 * the first value found for a name; ReadLicenses also requires the service key's Account value to
 * match. The removal method deletes values flagged by a "!"-prefixed marker value.
 */
using System.Collections.ObjectModel;
using System.Linq;


namespace Tobii.Tech.NETCommon.Registry
{
    /// <summary>
    /// Holds no state; every call reads the registry afresh, so repeated calls can see changes made
    /// in between.
    /// </summary>
    public class LicenseInfoProvider : ILicenseInfoProvider
    {
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; the same path as RegistryKeys.WindowsServicesKey.
        /// </summary>
        public const string RegistrySubKey = @"SYSTEM\CurrentControlSet\Services";
        /// <summary>
        /// Matched with a case-sensitive substring test on each service key name, not as a prefix.
        /// </summary>
        public const string RegistrySubKeyFilter = @"Tobii";
        public const string FeaturelicenseSubKey = @"Featurelicense";
        /// <summary>
        /// RegistryHelper is built with the default registry view here, unlike
        /// RegistryHive32Helper, which forces the 32-bit view.
        /// </summary>
        const Microsoft.Win32.RegistryHive LocalMachine = Microsoft.Win32.RegistryHive.LocalMachine;

        /// <summary>
        /// Returns every license name and value from all matching services, with values from nested
        /// subkeys folded in. When two services hold the same name, the one the registry lists
        /// first wins. The result is empty when no service matches or none has a Featurelicense
        /// key.
        /// </summary>
        public ReadOnlyDictionary<string, string> ReadAllLicenses()
        {
            var licenses = new System.Collections.Generic.Dictionary<string, string>();
            using (var registryHelper = new RegistryHelper(LocalMachine, RegistrySubKey))
            {
                // Lazy query over a list GetAllSubkeys has already materialized; that list is
                // empty if the services key can't be opened or listing keeps failing.
                var subKey = registryHelper.GetAllSubkeys().Where(it => it.Contains(RegistrySubKeyFilter));
                foreach (var key in subKey)
                {
                    // A path from the hive root is needed because ReadAllStringKeys opens paths
                    // relative to BaseKey, not to Subkey; for example, a child "XService" gives
                    // SYSTEM\CurrentControlSet\Services\XService\Featurelicense.
                    var licensesRoot = RegistrySubKey + "\\" + key + "\\" + FeaturelicenseSubKey;
                    var readLicenses = registryHelper.ReadAllStringKeys(licensesRoot);
                    foreach (var license in readLicenses)
                    {
                        // Keeps the first service's value for a duplicate name instead of letting
                        // later services overwrite it.
                        if (!licenses.ContainsKey(license.Key))
                        {
                            licenses[license.Key] = license.Value;
                        }
                    }
                }
            }

            // Wrapping stops callers from changing the result; the inner dictionary isn't
            // reachable elsewhere.
            return new ReadOnlyDictionary<string, string>(licenses);
        }

        /// <summary>
        /// Removes the licenses which have been explicitly marked for removal.
        /// </summary>
        public void ProcessLicensesMarkedForRemoval()
        {
            using (var registryHelper = new RegistryHelper(LocalMachine, RegistrySubKey))
            {
                var subKey = registryHelper.GetAllSubkeys().Where(it => it.Contains(RegistrySubKeyFilter));
                foreach (var key in subKey)
                {
                    var licensesRoot = RegistrySubKey + "\\" + key + "\\" + FeaturelicenseSubKey;
                    // This snapshot includes values from nested subkeys of Featurelicense, but the
                    // deletes below act only on the Featurelicense key itself.
                    var readLicenses = registryHelper.ReadAllStringKeys(licensesRoot);

                    // Marker values name their target with a leading "!". Replace strips every
                    // "!", so "!abc" targets "abc" and "!a!b" targets "ab". The query is lazy and
                    // reads readLicenses, a snapshot taken before any delete.
                    var licenseHashesToRemove = readLicenses.Where(k => k.Key.StartsWith("!"))
                        .Select(k => k.Key.Replace("!", ""));
                    foreach (var keyName in licenseHashesToRemove)
                    {
                        // The target is deleted only when it is in the snapshot: with values "abc"
                        // and "!abc" both are removed, while with only "!abc" just the marker
                        // goes.
                        if(readLicenses.ContainsKey(keyName))
                        {
                            registryHelper.DeleteValue(licensesRoot, keyName);
                        }
                        // The marker is removed in either case, so a handled request isn't
                        // processed again on the next call.
                        registryHelper.DeleteValue(licensesRoot, "!" + keyName);
                    }
                }
            }

        }

        /// <summary>
        /// Works like ReadAllLicenses but includes only services whose own key has an Account
        /// string equal, by ordinal case-sensitive comparison, to account. A null account matches
        /// no service, because a null accountName is skipped first.
        /// </summary>
        public ReadOnlyDictionary<string, string> ReadLicenses(string account)
        {
            var licenses = new System.Collections.Generic.Dictionary<string, string>();
            using (var registryHelper = new RegistryHelper(LocalMachine, RegistrySubKey))
            {
                var subKey = registryHelper.GetAllSubkeys().Where(it => it.Contains(RegistrySubKeyFilter));
                foreach (var key in subKey)
                {
                    // Account is read from the service key itself, not from Featurelicense.
                    // ReadNestedKey resolves its path relative to Subkey, so the bare child name
                    // is passed here, while ReadAllStringKeys below needs the full path.
                    var accountName = registryHelper.ReadNestedKey("Account", key);
                    if (accountName == null || accountName != account)
                        continue;

                    var licensesRoot = RegistrySubKey + "\\" + key + "\\" + FeaturelicenseSubKey;
                    var readLicenses = registryHelper.ReadAllStringKeys(licensesRoot);
                    foreach (var license in readLicenses)
                    {
                        if (!licenses.ContainsKey(license.Key))
                        {
                            licenses[license.Key] = license.Value;
                        }
                    }

                }
            }

            return new ReadOnlyDictionary<string, string>(licenses);
        }
        /// <summary>
        /// Fixed license identifier strings, one per feature, used exactly as written; some are in
        /// upper case and most in lower case. The class only defines them, and none of the methods
        /// above reads them.
        /// </summary>
        public static class Guids
        {
            /// <summary>
            /// This is the main Attention Module, providing presence and acuity data
            /// </summary>
            public const string AttentionModuleSettings = "21a7c59a-6f78-41b2-9e97-7dd32607da27";

            public const string WindowsCoreSettings = "7d56142d-d284-47b2-8d15-bd908f19400a";
            public const string AppSwitcherSettings = "53953a3a-07ad-4f85-8c64-058bb6a3b7e5";
            public const string SnapAssistSettings = "01fab9b5-8654-4598-b785-38299d977f7a";
            public const string PresenceSettings = "ed20d24c-8cfb-4537-9e52-570fdbc16a2d";
            public const string DimScreenSettings = "71203ec8-2b3b-4ce1-88ee-bf93244b5ebc";
            public const string StayAwakeSettings = "cd562bb6-3e2f-4c74-8c85-78a0983f829e";
            public const string PointersSettings = "18ec8053-cc7d-4761-a3a3-f4af518d396a";
            public const string SingleMonitorMouseWarpSettings = "91d13706-1f17-41b3-8824-df0c7ef7a345";
            public const string MultiMonitorMouseWarpSettings = "f13b2c4d-17d0-48df-ada7-ef516b0edb24";
            public const string SecuritySettings = "34ca81ae-ef9b-4de4-a298-7e5ec30639f1";
            public const string LockWindowsSettings = "c2e7d29b-2ee4-410a-bc7a-48a98b223ca8";
            public const string BlurScreenSettings = "56557d1c-a99c-4046-9e36-70018ea36fdd";
            public const string HighPrivacyModeSettings = "757812e0-ebe0-4a99-8905-f633557a4a50";
            public const string FaceIdSettings = "c3a7f9c2-a155-42a9-b975-de1ecfabc3b3";
            public const string WindowsHelloSettings = "88e1613d-4ce4-498b-8ee0-d109bc71121b";

            public const string PeekerSettings = "f106b71f-9d1e-4a2a-b529-486bf73fdbcd";

            /// <summary>
            /// Used as legacy Map license for map mouse
            /// </summary>
            public const string PeekerMapSettings = "5163f8c8-027e-4431-852c-6bcd7049dfe0";


            public const string MoonshotSettings = "4cd54d03-57d6-468e-9cfb-3e45a894828d";

            //Tobii Keyboard Controls
            public const string KeyboardSettings = "b1c0ac89-edab-48cc-8e61-ab26900f412e";
            public const string LogoSettings = "cb635e9a-fc79-412d-9681-2146870756b3";
            public const string KeyboardLightEffectSettings = "fa631ef8-2fff-44a8-ba14-e42666be8d15";
            public const string NotificationAreaIconSettings = "e750c516-bf8e-4dcd-986a-8f8dbbb7ecd3";
            public const string NotificationAreaSettings = "2d26199a-2a5c-42a8-9f20-e2d7b8dfe908";
            public const string NotificationDismissSettings = "2525f8cc-c294-482d-a136-f62242a6aad0";
            public const string ConceptSettings = "cbeaebe7-0ff6-47c6-a7b3-c7927036d78f";

            public const string ScreentimeSettings = "c2248f4e-1337-4d8f-8eff-e2b785b59453";
            public const string ScreenBreaksSettings = "00f9d503-343e-472a-8d80-a236b60b58e7";
            public const string DistanceToScreenSettings = "3aa9f057-f06e-4f82-a071-b8000a0bc90d";

            public const string WindowsLookToMoveSettings = "cb047d77-5af8-4e83-a1a5-c067794e84bf";
            public const string WindowLookToMoveSettings = "6e0fb53e-c9e2-47e1-b053-a9839ed310a6";
            public const string WakeOnApproachSettings = "14b5086a-4288-40b5-a72a-c947ba958362";

            public const string AutostartExperienceApp = "0ac543a0-7ab9-448b-9e2f-4e7135418197";
            public const string ExperienceAppLauncherSettings = "CB9BB06B-4E47-49BD-AFA0-A7F3A8FB26E1";

            //Notification center
            public const string ActionCenterSettings = "0ea6c7e5-df6e-431f-a78e-1e336f771363";
            public const string ActionCenterDismissSettings = "c7b613ae-4c87-4046-9d40-7f8298da2280";
            public const string ActionCenterFocusSettings = "003eb4b2-be41-40a8-9546-14ac91952709";

            // Feedback button in the corner
            public const string FeedbackButton = "f4f15109-3632-42cb-83ef-3ac0eea7aa82";

            /// <summary>
            /// The license to support black bars in video
            /// </summary>
            public const string BlackBarsSupport = "7a55f809-be38-4f55-aa95-5037ddbdade5";

            /// <summary>
            /// The license to support virtual camera
            /// </summary>
            public const string VCamSupport = "b79ee1b3-2746-4d7b-aa8f-eaba67a85ac5";

            /// <summary>
            /// The license to support virtual camera collaboration
            /// </summary>
            public const string VCamCollaborationSupport = "21c5c841-61b1-4449-b83b-c8bf13b90946";

            /// <summary>
            /// The license to support virtual camera avatar
            /// </summary>
            public const string VCamAvatarSupport = "4f98c6b6-1dce-4ea9-b04e-96229f7c1ce9";

            /// <summary>
            /// The license to support VCam use privacy policy
            /// </summary>
            public const string VCamPrivacySupport = "912d6f36-e16a-4c76-9c58-5b3be5658476";

            /// <summary>
            /// The license to support closing interaction detection in metadata
            /// </summary>
            public const string CloseInteraction = "09BAD782-5410-4D99-87D9-65986413AC60";

            public const string BatterySaverModeSettings = "825ea6c8-7794-49ed-a138-66eb9ccbb279";
            public const string FoveatedPrivacy = "EA107233-6DD5-40CE-BA7A-844B49CA34C9";
            public const string LowPowerSensorSettings = "1707edf3-bc71-4210-a9b8-2c547a36e5f3";
            public const string WinLowPowerSensorSettings = "e94f47fe-7ef8-4a1f-81e0-649c9a25104b";
        }

    }
}
