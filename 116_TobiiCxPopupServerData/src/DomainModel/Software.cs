/*
 * Describes a software product and its install data, built from a database `software` row, and can
 * track live download and install progress. `GetSoftware` cuts a serial number down to a product
 * code, finds the first matching product row and wraps each of its linked software rows. For each
 * row, the flags choose which related lists are loaded: display names, close-application entries,
 * four install/uninstall command lists, and versions. Versions are sorted in ascending numeric
 * order, which is why `LatestVersion` takes the last element. The progress properties raise
 * `PropertyChanged` only when a value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Tobii.Cx.Popup.Server.Data.EntityFramework;

namespace Tobii.Cx.Popup.Server.Data.DomainModel
{
    [Serializable]
    [DataContract]
    public class Software : DomainObject, INotifyPropertyChanged
    {
        public Software()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Passes all load flags as false, so only the base initialisation and default values apply
        /// and every related array stays null.
        /// </summary>
        protected Software(object basedOn)
            : this(basedOn, false, false, false, false, false)
        {
        }

        /// <summary>
        /// The lists are filled only when `basedOn` is a `software` entity; for any other object
        /// they stay null. `loadSupportCommands` controls all four command lists together.
        /// </summary>
        protected Software(object basedOn, bool loadDisplayNames, bool loadCloseApplications, bool loadSupportCommands, bool loadVersions, bool allowUnreleasedVersions)
            : base(basedOn)
        {
            SetDefaultValues();
            software software = basedOn as software;
            if (software != null)
            {
                if (loadDisplayNames) LoadDisplayNames(software);
                if (loadCloseApplications) LoadCloseApplications(software);
                if (loadSupportCommands) LoadSupportCommands(software);
                if (loadVersions) LoadVersions(software, allowUnreleasedVersions);
            }
        }

        /// <summary>
        /// Deserialization runs no constructor, so this callback restores `TempFilePath` before
        /// members are read. A serialized value still overwrites it afterwards.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingCallback(StreamingContext c)
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Shared by the constructors and the deserializing callback so `TempFilePath` starts as an
        /// empty string rather than null.
        /// </summary>
        protected void SetDefaultValues()
        {
            TempFilePath = string.Empty;
        }

        [PropertyTarget("id")]
        [DataMember]
        public long Id { get; set; }

        [PropertyTarget("name")]
        [DataMember]
        public string Name { get; set; }

        [PropertyTarget("language")]
        [DataMember]
        public int? Language { get; set; }

        [PropertyTarget("is_auto_update_client")]
        [DataMember]
        public bool IsAutoUpdateClient { get; set; }

        [PropertyTarget("is_eye_control_suite")]
        [DataMember]
        public bool IsEyeControlSuite { get; set; }

        [DataMember]
        public SoftwareDisplayName[] DisplayNames { get; set; }

        [DataMember]
        public CloseApplication[] CloseApplications { get; set; }

        [DataMember]
        public InstallSupportCommand[] BeforeUninstallCommands { get; set; }

        [DataMember]
        public InstallSupportCommand[] AfterInstallCommands { get; set; }
        
        [DataMember]
        public InstallSupportCommand[] BeforeInstallCommands { get; set; }

        [DataMember]
        public InstallSupportCommand[] AfterUninstallCommands { get; set; }

        [DataMember]
        public Version[] Versions { get; set; }

        [DataMember]
        public Version CurrentVersion { get; set; }

        [DataMember]
        public Version RecommendedVersion { get; set; }

        public Version LatestVersion
        {
            get
            {
                var versions = Versions;
                if ((versions != null) && (versions.Length > 0))
                {
                    return versions[versions.Length - 1];
                }
                return null;
            }
        }

        [DataMember]
        public string TempFilePath { get; set; }

        [DataMember]
        public string ProductCode { get; set; }

        /// <summary>
        /// Builds a fresh list on every read: `Name` first, then each display name not already
        /// present, compared with case-sensitive string equality. For example, Name "A" with
        /// display names "A", "B", "B" gives ["A", "B"]. `Name` is added even when it is null.
        /// </summary>
        public List<string> AllNames
        {
            get
            {
                List<string> names = new List<string>() { Name };
                if (DisplayNames != null)
                {
                    foreach (var item in DisplayNames)
                    {
                        if (!names.Contains(item.Name)) names.Add(item.Name);
                    }
                }
                return names;
            }
        }

        private void LoadDisplayNames(software loadFrom)
        {
            if (loadFrom != null)
            {
                // `Load()` fetches the related rows from the database before they are enumerated.
                // No ordering is applied, so the array follows the order the rows come back in.
                loadFrom.software_display_name.Load();
                var l = loadFrom.software_display_name.ToList();
                DisplayNames = new SoftwareDisplayName[l.Count];
                for (int i = 0; i < DisplayNames.Length; i++) DisplayNames[i] = new SoftwareDisplayName(l[i]);
            }
        }

        private void LoadCloseApplications(software loadFrom)
        {
            if (loadFrom != null)
            {
                loadFrom.software_install_close_application.Load();
                var l = loadFrom.software_install_close_application.ToList();
                CloseApplications = new CloseApplication[l.Count];
                for (int i = 0; i < CloseApplications.Length; i++) CloseApplications[i] = new CloseApplication(l[i]);
            }
        }

        /// <summary>
        /// Fills each of the four command arrays from its own related collection, sorted ascending
        /// by the `order` column so commands run in their configured sequence. An empty collection
        /// gives a zero-length array, not null.
        /// </summary>
        private void LoadSupportCommands(software loadFrom)
        {
            if (loadFrom != null)
            {
                loadFrom.software_before_uninstall_command.Load();
                var l = loadFrom.software_before_uninstall_command.OrderBy(command => command.order).ToList();
                BeforeUninstallCommands = new InstallSupportCommand[l.Count];
                for (int i = 0; i < BeforeUninstallCommands.Length; i++) BeforeUninstallCommands[i] = new InstallSupportCommand(l[i]);

                loadFrom.software_after_install_command.Load();
                var l2 = loadFrom.software_after_install_command.OrderBy(command => command.order).ToList();
                AfterInstallCommands = new InstallSupportCommand[l2.Count];
                for (int i = 0; i < AfterInstallCommands.Length; i++) AfterInstallCommands[i] = new InstallSupportCommand(l2[i]);


                loadFrom.software_before_install_command.Load();
                var l3 = loadFrom.software_before_install_command.OrderBy(command => command.order).ToList();
                BeforeInstallCommands = new InstallSupportCommand[l3.Count];
                for (int i = 0; i < BeforeInstallCommands.Length; i++) BeforeInstallCommands[i] = new InstallSupportCommand(l3[i]);

                loadFrom.software_after_uninstall_command.Load();
                var l4 = loadFrom.software_after_uninstall_command.OrderBy(command => command.order).ToList();
                AfterUninstallCommands = new InstallSupportCommand[l4.Count];
                for (int i = 0; i < AfterUninstallCommands.Length; i++) AfterUninstallCommands[i] = new InstallSupportCommand(l4[i]);
            }
        }

        private void LoadVersions(software loadFrom, bool allowNotReleased)
        {
            if (loadFrom != null)
            {
                loadFrom.version.Load();
                var l = loadFrom.version.Where(v => v.released || allowNotReleased).OrderBy(v => v.major).ThenBy(v => v.minor).ThenBy(v => v.build).ThenBy(v => v.revision).ToList();
                Versions = new Version[l.Count];
                for (int i = 0; i < Versions.Length; i++) Versions[i] = new Version(l[i]);
            }
        }

        public static List<Software> GetSoftware(string serialNumber)
        {
            return GetSoftware(serialNumber, false, false, false, false, false);
        }

        /// <summary>
        /// Returns an empty list when no product code matches. If several product rows share the
        /// code, only the first one's software is used. The `loadBeforeUninstallCommands` flag is
        /// passed to the constructor's `loadSupportCommands` parameter and so loads all four
        /// command lists.
        /// </summary>
        public static List<Software> GetSoftware(string serialNumber, bool loadDisplayNames, bool loadCloseApplications, bool loadBeforeUninstallCommands, bool loadVersions, bool allowUnreleasedVersions)
        {
            var entities = new tobiisoftwareupdateEntities();

            var productCode = GetProductCode(serialNumber);

            var product = entities.tobii_product_code.Where(p => p.code == productCode).ToList();

            List<Software> s = new List<Software>();
            if (product.Count > 0)
            {
                product[0].software.Load();
                foreach (var item in product[0].software.ToList())
                {
                    s.Add(new Software(item, loadDisplayNames, loadCloseApplications, loadBeforeUninstallCommands, loadVersions, allowUnreleasedVersions));
                }
            }
            return s;

        }

        /// <summary>
        /// Keeps the text before the first hyphen: "ABC-123-X" gives "ABC". A serial number without
        /// a hyphen, or null, is returned unchanged.
        /// </summary>
        private static string GetProductCode(string serialNumber)
        {
            string productCode = serialNumber;

            if (serialNumber != null && serialNumber.IndexOf("-") > -1)
            {
                productCode = serialNumber.Substring(0, serialNumber.IndexOf("-"));
            }

            return productCode;
        }

        private bool _isDownloading = false;
        public bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }
            set
            {
                if (_isDownloading != value)
                {
                    _isDownloading = value;
                    OnPropertyChanged("IsDownloading");
                }
            }
        }

        /// <summary>
        /// Starts at 100,000 bytes until a real total is assigned. Like every field initializer
        /// here, it does not run during deserialization.
        /// </summary>
        private long _totalBytes = 100 * 1000;
        public long TotalBytes
        {
            get
            {
                return _totalBytes;
            }
            set
            {
                if (_totalBytes != value)
                {
                    _totalBytes = value;
                    OnPropertyChanged("TotalBytes");
                }
            }
        }

        private long _transferredBytes = 0;
        public long TransferredBytes
        {
            get
            {
                return _transferredBytes;
            }
            set
            {
                if (_transferredBytes != value)
                {
                    _transferredBytes = value;
                    OnPropertyChanged("TransferredBytes");
                }
            }
        }

        private bool _isInstalling = false;
        public bool IsInstalling
        {
            get
            {
                return _isInstalling;
            }
            set
            {
                if (_isInstalling != value)
                {
                    _isInstalling = value;
                    OnPropertyChanged("IsInstalling");
                }
            }
        }

        /// <summary>
        /// Starts at 10,000 steps until a real count is assigned.
        /// </summary>
        private int _installSteps = 10 * 1000;
        public int InstallSteps
        {
            get
            {
                return _installSteps;
            }
            set
            {
                if (_installSteps != value)
                {
                    _installSteps = value;
                    OnPropertyChanged("InstallSteps");
                }
            }
        }

        private int _installStepsProcessed = 0;
        public int InstallStepsProcessed
        {
            get
            {
                return _installStepsProcessed;
            }
            set
            {
                if (_installStepsProcessed != value)
                {
                    _installStepsProcessed = value;
                    OnPropertyChanged("InstallStepsProcessed");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers run synchronously on whichever thread set the property.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
