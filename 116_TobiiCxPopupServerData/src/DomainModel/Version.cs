using System;
using System.Runtime.Serialization;

namespace Tobii.Cx.Popup.Server.Data.DomainModel
{
    #region --- Namespace Using Directives ---

    using System.Linq;

    #endregion

    /// <summary>
    ///     Represents a version of software, or a software update.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Version : DomainObject
    {
        #region --- Constructors ---

        /// <summary>
        ///     Initializes a new instance of the <see cref="Version"/> class.
        /// </summary>
        public Version() { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Version"/> class.
        ///     Fields not set by the constructor will not be set.
        /// </summary>
        /// <param name="basedOn">The object to create the <see cref="Version"/> based on.</param>
        internal Version(object basedOn) : base(basedOn)
        {
            // Only a database version row gets its related data loaded. Any other object leaves
            // the collections and ParentSoftware null.
            if (basedOn is version)
            {
                // Each loader reads its own related rows, so this constructor touches every
                // relation of the row. Dependencies are built with the other constructor, so
                // loading stops one level down.
                LoadSupportCommands(basedOn as version);
                LoadComments(basedOn as version);
                LoadDependencies(basedOn as version);
                LoadParentSoftware(basedOn as version);
                LoadNetDependency(basedOn as version);
                LoadVersionLicensingInformation(basedOn as version);
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Version"/> class.
        ///     Set the possible properties to null by using the constructor arguments.
        /// </summary>
        /// <param name="basedOn">The object to create the <see cref="Version"/> based on.</param>
        /// <param name="loadSupportCommands">If true, loads all the support commands.</param>
        /// <param name="loadComments">If true, loaded all the version comments.</param>
        /// <param name="loadDependecies">If true, loads all the dependencies.</param>
        /// <param name="loadParentSoftware">If true, loads the parent software of the version.</param>
        /// <param name="loadNetDependency">If true, loads the .NET dependency of the version.</param>
        internal Version(
            object basedOn, 
            bool loadSupportCommands, 
            bool loadComments, 
            bool loadDependecies, 
            bool loadParentSoftware, 
            bool loadNetDependency) : base(basedOn)
        {
            // Same guard as the full constructor. A non-version object leaves every collection
            // null, not empty.
            if (basedOn is version)
            {
                if (loadSupportCommands)
                {
                    LoadSupportCommands(basedOn as version);
                }
                else
                {
                    // Skipped relations get empty arrays instead of null, so serialized clients
                    // see an empty list rather than a missing member.
                    BeforeUninstallCommands = new InstallSupportCommand[0];
                    AfterInstallCommands = new InstallSupportCommand[0];
                    BeforeInstallCommands = new InstallSupportCommand[0];
                    AfterUninstallCommands = new InstallSupportCommand[0];
                }

                if (loadComments)
                {
                    LoadComments(basedOn as version);
                }
                else
                {
                    Comments = new VersionComment[0];
                }

                if (loadDependecies)
                {
                    LoadDependencies(basedOn as version);
                }
                else
                {
                    // Set when the version is built as a dependency, so a dependency never carries
                    // its own dependency list and cycles between versions cannot recurse.
                    Dependencies = new Version[0];
                }

                if (loadParentSoftware)
                {
                    LoadParentSoftware(basedOn as version);
                }
                else
                {
                    // Placeholder with default Name and Id so callers can read ParentSoftware
                    // without a null check when it was not requested.
                    ParentSoftware = new Software();
                }

                if (loadNetDependency)
                {
                    LoadNetDependency(basedOn as version);
                }
                else
                {
                    DotNetDependency = new global::System.Version(0, 0, 0, 0);
                }

                // Licensing text is loaded whatever the flags say, so a dependency also carries
                // its licence.
                LoadVersionLicensingInformation(basedOn as version);
            }
        }

        #endregion

        #region --- ORModel derived properties ---

        /// <summary>
        ///     Gets or sets the version id.
        /// </summary>
        [PropertyTarget("id")]
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        ///     Gets or sets the major version number.
        /// </summary>
        [PropertyTarget("major")]
        [DataMember]
        public int? Major { get; set; }

        /// <summary>
        ///     Gets or sets the minor version number.
        /// </summary>
        [PropertyTarget("minor")]
        [DataMember]
        public int? Minor { get; set; }

        /// <summary>
        ///     Gets or sets the build number.
        /// </summary>
        [PropertyTarget("build")]
        [DataMember]
        public int? Build { get; set; }

        /// <summary>
        ///     Gets or sets the revision number.
        /// </summary>
        [PropertyTarget("revision")]
        [DataMember]
        public int? Revision { get; set; }

        /// <summary>
        ///     Gets or sets the required major version number.
        /// </summary>
        [PropertyTarget("required_major")]
        [DataMember]
        public int? RequiredMajor { get; set; }

        /// <summary>
        ///     Gets or sets the required minor version number.
        /// </summary>
        [PropertyTarget("required_minor")]
        [DataMember]
        public int? RequiredMinor { get; set; }

        /// <summary>
        ///     Gets or sets the required build number.
        /// </summary>
        [PropertyTarget("required_build")]
        [DataMember]
        public int? RequiredBuild { get; set; }

        /// <summary>
        ///     Gets or sets the required revision number.
        /// </summary>
        [PropertyTarget("required_revision")]
        [DataMember]
        public int? RequiredRevision { get; set; }

        /// <summary>
        ///     Gets or sets the file location.
        /// </summary>
        [PropertyTarget("file_location")]
        [DataMember]
        public string FileLocation { get; set; }

        /// <summary>
        ///     Gets or sets the file md5 sum.
        /// </summary>
        [PropertyTarget("file_md5_sum")]
        [DataMember]
        public string FileMd5Sum { get; set; }

        /// <summary>
        ///     Gets or sets the install command.
        /// </summary>
        [PropertyTarget("install_command")]
        [DataMember]
        public string InstallCommand { get; set; }

        /// <summary>
        ///     Gets or sets the install argument.
        /// </summary>
        [PropertyTarget("install_argument")]
        [DataMember]
        public string InstallArgument { get; set; }

        /// <summary>
        ///     Gets or sets the update only if software is installed flag.
        /// </summary>
        [PropertyTarget("update_only_if_software_installed")]
        [DataMember]
        public bool UpdateOnlyIfSoftwareIsInstalled { get; set; }

        /// <summary>
        ///     Gets or sets the requires a restart of the OS flag.
        /// </summary>
        [PropertyTarget("requires_os_restart")]
        [DataMember]
        public bool RequiresOsRestart { get; set; }

        /// <summary>
        ///     Gets or sets the requires a restart of the application flag.
        /// </summary>
        [PropertyTarget("requires_application_restart")]
        [DataMember]
        public bool RequiresApplicationRestart { get; set; }

        /// <summary>
        ///     Gets a value indicating whether this version is released.
        /// </summary>
        [PropertyTarget("released")]
        [DataMember]
        public bool Released { get; set; }

        /// <summary>
        ///     Gets a value indicating whether this is to run uninstall 
        ///     commands before the installer is run.
        /// </summary>
        [PropertyTarget("run_uninstall_before_installer")]
        [DataMember]
        public bool RunUninstallBeforeInstaller { get; set; }

        /// <summary>
        ///     Gets or sets a collection of the version comments.
        /// </summary>
        [DataMember]
        public VersionComment[] Comments { get; set; }

        /// <summary>
        ///     Gets or sets the Version Licensing Information.
        /// </summary>
        [DataMember]
        public VersionLicensingInformation VersionLicensingInformation { get; set; }

        /// <summary>
        ///     Gets or sets a <see cref="Version"/> collection holding the dependencies of this version.
        /// </summary>
        [DataMember]
        public Version[] Dependencies { get; set; }

        /// <summary>
        ///     Gets or sets a <see cref="InstallSupportCommand"/> collection holding the verison's 
        ///     before uninstall support commands.
        /// </summary>
        [DataMember]
        public InstallSupportCommand[] BeforeUninstallCommands { get; set; }

        /// <summary>
        ///     Gets or sets a <see cref="InstallSupportCommand"/> collection holding the verison's 
        ///     after install support commands.
        /// </summary>
        [DataMember]
        public InstallSupportCommand[] AfterInstallCommands { get; set; }

        /// <summary>
        ///     Gets or sets a <see cref="InstallSupportCommand"/> collection holding the verison's 
        ///     before install support commands.
        /// </summary>
        [DataMember]
        public InstallSupportCommand[] BeforeInstallCommands { get; set; }

        /// <summary>
        ///     Gets or sets a <see cref="InstallSupportCommand"/> collection holding the verison's 
        ///     after uninstall support commands.
        /// </summary>
        [DataMember]
        public InstallSupportCommand[] AfterUninstallCommands { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the auto-update server should redirect 
        ///     the installer log to a seperate log. When this flag is true the logs of the installer 
        ///     is integrated in the auto-updater log which can make it easier to debug if necessary.
        /// </summary>
        [PropertyTarget("redirect_logs")]
        [DataMember]
        public bool RedirectLogs { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the auto-update server should run commands 
        ///     using the command line.
        /// </summary>
        [PropertyTarget("requires_cmd")]
        [DataMember]
        public bool RequiresCmd { get; set; }

        #endregion

        #region --- Other Properties ---

        /// <summary>
        ///     Gets or sets the .NET dependency (if any) for the version.
        /// </summary>
        public global::System.Version DotNetDependency { get; set; }

        /// <summary>
        ///     Gets or sets the type of the dependency on the .NET framework. 1 means the 
        ///     version depends on an installed version of .NET framework. 2 means the version 
        ///     causes a installation of a .NET framework. If this is zero, the version doesn't have 
        ///     a .NET dependency.
        /// </summary>
        public int DotNetType { get; set; }

        /// <summary>
        ///     Gets or sets a <see cref="Software"/> containing the parent software for the <see cref="Version"/>.
        /// </summary>
        public Software ParentSoftware { get; set; }

        /// <summary>
        ///     Gets or sets a <see cref="System.Version"/> representing the full version number.
        /// </summary>
        /// <remarks>This property isn't returned from the service, nor is it accepted by the 
        /// service through a SET call. It's purely an object-oriented bridge over Major, Minor, Build and 
        /// Revision.</remarks>
        public global::System.Version FullVersion
        {
            get
            {
                // Returns null when Major or Minor is null or all four parts add up to zero.
                // Callers such as VersionAsString must handle null.
                return CreateVersion(Major, Minor, Build, Revision);
            }

            set
            {
                // System.Version reports -1 for a Build or Revision it was not given. That -1 is
                // stored as is, and CreateVersion reads a negative part as absent, so a value set
                // as "1.2" reads back as "1.2".
                Major = value.Major;
                Minor = value.Minor;
                Build = value.Build;
                Revision = value.Revision;
            }
        }

        /// <summary>
        ///     Gets or sets a <see cref="System.Version"/> representing the full required version number.
        /// </summary>
        /// <remarks>This property isn't returned from the service, nor is it accepted by the 
        /// service through a SET call. It's purely an object-oriented bridge over RequiredMajor, RequiredMinor, 
        /// RequiredBuild and RequiredRevision.</remarks>
        public global::System.Version FullRequiredVersion
        {
            get
            {
                // Same rules as FullVersion: null when RequiredMajor or RequiredMinor is null or
                // every required part is zero.
                return CreateVersion(RequiredMajor, RequiredMinor, RequiredBuild, RequiredRevision);
            }

            set
            {
                // As with FullVersion, a missing Build or Revision is stored as -1 and read back
                // as absent.
                RequiredMajor = value.Major;
                RequiredMinor = value.Minor;
                RequiredBuild = value.Build;
                RequiredRevision = value.Revision;
            }
        }

        /// <summary>
        ///     Used to create a <see cref="System.Version"/>. This cannot be done with the 
        ///     basic constructor since it requires at least a major and minor version number. This is 
        ///     not neccesarily available in the ORModel type.
        /// </summary>
        /// <param name="major">The major version number.</param>
        /// <param name="minor">The minor version number.</param>
        /// <param name="build">The build number.</param>
        /// <param name="revision">The revision.</param>
        /// <returns>A <see cref="System.Version"/> object created from the ORModel fields, or null if 
        /// the major or minor number is missing or all the numbers are zero.</returns>
        private static global::System.Version CreateVersion(
            int? major,
            int? minor,
            int? build,
            int? revision)
        {
            // System.Version needs at least a major and minor part, so without both there is
            // nothing to build.
            if (major.HasValue && minor.HasValue)
            {
                // Negative or null parts count as 0 in the sum. For example, 0, 0, -1, null sums
                // to 0, and 1, 0, null, null sums to 1.
                var sum = (major > -1 ? major : 0)
                    + (minor > -1 ? minor : 0)
                    + (build > -1 ? build : 0)
                    + (revision > -1 ? revision : 0);

                if (sum > 0)
                {
                    // The part count follows the last usable part. With a usable revision the
                    // result has four parts, and a missing or negative build becomes 0, so 2, 1,
                    // null, 5 gives 2.1.0.5. With only a usable build you get 2.1.3, and otherwise
                    // 2.1. Negative major or minor values become 0.
                    return revision > -1 && revision != null
                        ? new global::System.Version(
                        major > -1 ? major.Value : 0,
                        minor > -1 ? minor.Value : 0,
                        build > -1 && build != null ? build.Value : 0,
                        revision > -1 ? revision.Value : 0)
                        : build > -1 && build != null
                        ? new global::System.Version(
                        major > -1 ? major.Value : 0,
                        minor > -1 ? minor.Value : 0,
                        build > -1 ? build.Value : 0)
                        : new global::System.Version(
                        major > -1 ? major.Value : 0,
                        minor > -1 ? minor.Value : 0);
                }
            }

            return null;
        }

        /// <summary>
        ///     Gets the full version as a string instead of a System.Version. Returns string.Empty if
        ///     no full version can be created.
        /// </summary>
        public string VersionAsString
        {
            get
            {
                var result = string.Empty;
                // Read once into a local, because each FullVersion read builds a new Version.
                var version = FullVersion;

                if (version != null)
                {
                    result = version.ToString();
                }

                // Empty string, not null, when no version can be built, for example when Major is
                // null or all parts are zero.
                return result;
            }
        }
        #endregion

        #region --- Setting properties from ORM objects ---

        /// <summary>
        ///     Loads all the <see cref="Version"/> version dependencies from the given <see cref="version"/>.
        /// </summary>
        /// <param name="loadFrom">The <see cref="version"/> to load the dependencies from.</param>
        private void LoadDependencies(version loadFrom)
        {
            if (loadFrom != null)
            {
                // The dependency collection is fetched explicitly before it is read. Without
                // Load() the list may come back empty.
                loadFrom.version2.Load();
                var loadedDependencies = loadFrom.version2.ToList();

                for (var currentDependency = 0; currentDependency < loadedDependencies.Count; currentDependency++)
                {
                    // A version that lists itself as a dependency is dropped here. This guards
                    // against the version appearing in its own Dependencies array.
                    if (loadedDependencies[currentDependency].id == loadFrom.id)
                    {
                        loadedDependencies.RemoveAt(currentDependency);
                    }
                }

                // Sized after self-references are removed, so the array matches the filtered list
                // exactly.
                var newDependencies = new Version[loadedDependencies.Count];

                for (var currentDependency = 0; currentDependency < newDependencies.Length; currentDependency++)
                {
                    // Must load support commands, comments and licensing information
                    // because the version depends on all the dependencies being installed. If they're
                    // not, the version won't be able to install porperly.
                    newDependencies[currentDependency] = new Version(
                        loadedDependencies[currentDependency],
                        true,
                        true,
                        false,
                        true,
                        true);
                }

                // Replaced as a whole, not appended, so calling this again does not duplicate
                // entries.
                Dependencies = newDependencies;
            }
        }

        /// <summary>
        ///     Loads the native .net version depenency of the version from the given version.
        /// </summary>
        /// <param name="loadFrom">The version to load the native .net version dependency from.</param>
        private void LoadNetDependency(version loadFrom)
        {
            if (loadFrom != null)
            {
                // The .NET dependency row is optional. Load() fetches it so that Value is null
                // only when the row is absent.
                loadFrom.version_depends_on_dotnetReference.Load();

                if (loadFrom.version_depends_on_dotnetReference.Value != null)
                {
                    // Parts are read in the order minor, major, build. Only the constructor call
                    // below fixes which is which, so keep the argument order there.
                    int netMinor = loadFrom.version_depends_on_dotnetReference.Value.net_minor;
                    int netMajor = loadFrom.version_depends_on_dotnetReference.Value.net_major;
                    int netBuild = loadFrom.version_depends_on_dotnetReference.Value.net_build;
                    int? netRevision = loadFrom.version_depends_on_dotnetReference.Value.net_revision;

                    // Revision is optional in the row. Without it a three-part version is built,
                    // whose Revision reads as -1.
                    DotNetDependency = netRevision.HasValue
                        ? new global::System.Version(netMajor, netMinor, netBuild, netRevision.Value)
                        : new global::System.Version(netMajor, netMinor, netBuild);
                    // DotNetType is set only when a dependency row exists. Otherwise it keeps its
                    // default of 0, meaning no .NET dependency.
                    DotNetType = loadFrom.version_depends_on_dotnetReference.Value.type;
                }
                else
                {
                    // No row gives a 0.0 version instead of null, so DotNetDependency is non-null
                    // whenever this method runs with a row.
                    DotNetDependency = new global::System.Version();
                }
            }
        }

        /// <summary>
        ///     Loads the parent software of the version from the given version.
        /// </summary>
        /// <param name="loadFrom">The version to load the software from.</param>
        private void LoadParentSoftware(version loadFrom)
        {
            loadFrom?.softwareReference?.Load();

            // Both the reference and the loaded entity must be present. Otherwise ParentSoftware
            // keeps its current value, which is null on the full constructor path.
            if (loadFrom != null && loadFrom.softwareReference != null && loadFrom.software != null)
            {
                // Only Name and Id are copied. The software's own versions are not loaded, which
                // keeps the object graph shallow.
                ParentSoftware = new Software()
                                     {
                                         Name = loadFrom.software.name,
                                         Id = loadFrom.software.id
                                     };
            }
        }

        /// <summary>
        ///     Loads all the comments for the given <see cref="version"/> version.
        /// </summary>
        /// <param name="loadFrom">The <see cref="version"/> to load the <see cref="Comments"/> from.</param>
        private void LoadComments(version loadFrom)
        {
            if (loadFrom != null)
            {
                // Loop over each one of the ORModel version comments and set them to the 
                // version comments.
                loadFrom.version_comment.Load();
                // Comments keep the order the collection returns them in. Unlike support commands,
                // they are not sorted.
                var loadedComments = loadFrom.version_comment.ToList();
                var newComments = new VersionComment[loadedComments.Count];

                for (var currentComment = 0; currentComment < newComments.Length; currentComment++)
                {
                    // Each comment is filled through the DomainObject base from the row's mapped
                    // properties.
                    newComments[currentComment] = new VersionComment(loadedComments[currentComment]);
                }

                Comments = newComments;
            }
        }

        /// <summary>
        /// Loads the version licensing information.
        /// </summary>
        /// <param name="loadFrom">The load from.</param>
        private void LoadVersionLicensingInformation(version loadFrom)
        {
            if (loadFrom != null)
            {
                loadFrom.version_licensing_informationReference.Load();
                // Licensing is optional. When no row exists, VersionLicensingInformation stays
                // null on both constructor paths, not an empty object.
                if (loadFrom.version_licensing_information != null)
                {
                    VersionLicensingInformation = new VersionLicensingInformation(loadFrom.version_licensing_information);
                }
            }
        }
        /// <summary>
        ///     Loads all the support commands for the given <see cref="version"/> version.
        /// </summary>
        /// <param name="loadFrom">The <see cref="version"/> to load the support commands from.</param>
        private void LoadSupportCommands(version loadFrom)
        {
            if (loadFrom != null)
            {
                // Load the before uninstall commands.
                loadFrom.version_before_uninstall_command.Load();
                // Sorted by the row's order value because clients run these commands in array
                // order. An unsorted query would make the execution order depend on the database.
                var loadedBeforeUninstall = loadFrom.version_before_uninstall_command.OrderBy(
                        command => command.order).ToList();
                var newBeforeUninstall = new InstallSupportCommand[loadedBeforeUninstall.Count];

                for (var currentCommand = 0; currentCommand < newBeforeUninstall.Length; currentCommand++)
                {
                    newBeforeUninstall[currentCommand] = new InstallSupportCommand(
                        loadedBeforeUninstall[currentCommand]);
                }

                // All four command arrays follow the same pattern. An empty relation yields an
                // empty array, never null.
                BeforeUninstallCommands = newBeforeUninstall;

                // Load the after install commands.
                loadFrom.version_after_install_command.Load();
                // Sorted for the same reason as the before-uninstall commands: array order is run
                // order.
                var loadedAfterInstall = loadFrom.version_after_install_command.OrderBy(
                        command => command.order).ToList();
                var newAfterInstall = new InstallSupportCommand[loadedAfterInstall.Count];

                for (var currentCommand = 0; currentCommand < newAfterInstall.Length; currentCommand++)
                {
                    newAfterInstall[currentCommand] = new InstallSupportCommand(
                        loadedAfterInstall[currentCommand]);
                }

                AfterInstallCommands = newAfterInstall;

                // Load the before install commands.
                loadFrom.version_before_install_command.Load();
                // Sorted by order so the before-install steps run in their configured sequence.
                var loadedBeforeInstall = loadFrom.version_before_install_command.OrderBy(
                        command => command.order).ToList();
                var newBeforeInstall = new InstallSupportCommand[loadedBeforeInstall.Count];

                for (var currentCommand = 0; currentCommand < newBeforeInstall.Length; currentCommand++)
                {
                    newBeforeInstall[currentCommand] = new InstallSupportCommand(
                        loadedBeforeInstall[currentCommand]);
                }

                BeforeInstallCommands = newBeforeInstall;

                // Load the after uninstall commands.
                loadFrom.version_after_uninstall_command.Load();
                // Sorted by order. Equal order values keep no guaranteed relative order.
                var loadedAfterUninstall = loadFrom.version_after_uninstall_command.OrderBy(
                        command => command.order).ToList();
                var newAfterUninstall = new InstallSupportCommand[loadedAfterUninstall.Count];

                for (var currentCommand = 0; currentCommand < newAfterUninstall.Length; currentCommand++)
                {
                    newAfterUninstall[currentCommand] = new InstallSupportCommand(
                        loadedAfterUninstall[currentCommand]);
                }

                AfterUninstallCommands = newAfterUninstall;
            }
        }
        #endregion
    }
}
