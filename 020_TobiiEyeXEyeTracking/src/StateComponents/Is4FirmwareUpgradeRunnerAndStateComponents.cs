/*
 * Finds and installs eye tracker firmware packages, publishes fixed tracker values and a
 * firmware-upgrade notifier to the state system, and keeps a list of screen plane configurations.
 * Is4FirmwareUpgradeRunner asks FirmwareUpgradeHelper for the packages that match a platform type,
 * keeps the one with the highest version and compares it with the tracker's current version.
 * Upgrade then creates a native upgrade context, runs the upgrade and destroys the context. The
 * two state components register getters for their paths in their constructors.
 * ScreenConfigurationProvider loads screen planes from files in priority order when it is built,
 * accepts more through an "add" signal, and answers Q(...) queries against what it holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Marshalling;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Registry;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.FirmwareUpgrade.Net;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    using FirmwareUpgrade = Tobii.FirmwareUpgrade.Net.FirmwareUpgrade;

    /// <summary>
    /// Has two steps: checking whether a newer package exists, and running an upgrade with a chosen
    /// package path.
    /// </summary>
    public class Is4FirmwareUpgradeRunner : IFirmwareUpgradeRunner<FirmwareUpgradeError, FirmwareUpgradeState>
    {
        /// <summary>
        /// Returns true only when a package for platformType exists and the current version is
        /// empty or older. For example, current "1.2.3" against latest "1.10.0" compares 1 with 1,
        /// then "2.3" with "10.0", giving 2 - 10 = -8, so the result is true.
        /// </summary>
        public bool CheckUpgradeAvailable(string platformType, string currentFirmwareVersion, out string latestFirmwareVersion, out string latestFirmwarePath)
        {
            // Set first so that every return, including the catch below, leaves both outputs
            // defined; TryGetLatestFirmware overwrites them on success.
            latestFirmwareVersion = string.Empty;
            latestFirmwarePath = string.Empty;
            try
            {
                var fwPaths = FirmwareUpgradeHelper.GetFirmwareFilePathsForPlatformType(platformType);

                // The list is empty when no package's parsed platform type matches.
                if (!fwPaths.Any())
                {
                    this.LogWarning("No .tobiipkg file matching the platform" + platformType + " found");
                    return false;
                }
                if (!FirmwareUpgradeHelper.TryGetLatestFirmware(fwPaths, out latestFirmwareVersion, out latestFirmwarePath))
                {
                    this.LogInfo("Got null version string from fw file parser, aborting...");
                    return false;
                }

                // With no known current version, any package found counts as an upgrade.
                if (string.IsNullOrEmpty(currentFirmwareVersion))
                {
                    return true;
                }

                // Only a strictly newer package counts; equal versions compare as 0 and give
                // false.
                return FirmwareUpgradeHelper.CompareFirmwareVersions(currentFirmwareVersion, latestFirmwareVersion) < 0;
            }
            catch (Exception e)
            {
                // GetFirmwareFilePathsForPlatformType throws IOException when the firmware folder
                // is missing; that error and any other end up here and disable the upgrade.
                this.LogError("Unexpected error while listing firmware packages (Firmware upgrade will be disabled): " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Upgrade messages from the native library are sent to LogInfo with a prefix, and each
        /// state it reports is forwarded to upgradeStateChanged. The return value is the
        /// context-creation error or the upgrade error.
        /// </summary>
        public FirmwareUpgradeError Upgrade(string trackerUri, string firmwarePackagePath, Action<FirmwareUpgradeState> upgradeStateChanged)
        {
            // The first argument the log callback receives is ignored; only the message text is
            // logged.
            var customLog = new FirmwareUpgradeCustomLog
            {
                LogFunc = ((_, message) => this.LogInfo("[Firmware Upgrade] " + message))
            };

            IntPtr context;
            var upgradeContextError = FirmwareUpgrade.CreateContext(out context, trackerUri, customLog:customLog);
            // No context exists on this path, so the method returns without calling
            // DestroyContext.
            if (upgradeContextError != FirmwareUpgradeError.FwuNoError)
            {
                return upgradeContextError;
            }

            // The buffer size and pointer passed with each state are dropped; only the state value
            // reaches the caller's callback.
            var receiver = new FirmwareUpgradeCustomStateReceiver
            {                
                stateFunc = (state, buffersize, ptr) => upgradeStateChanged.Invoke(state)
            };

            var upgradeError = FirmwareUpgrade.UpgradeFirmware(context, firmwarePackagePath, receiver);

            // Runs after UpgradeFirmware returns, whatever error it gave, so a finished upgrade
            // never leaves the context open.
            FirmwareUpgrade.DestroyContext(context);

            return upgradeError;
        }
    }

    internal static class FirmwareUpgradeHelper
    {
        /// <summary>
        /// Looks for *.tobiipkg files in a folder derived from the engine's path and keeps those
        /// whose platform type, read by a native parser, matches devicePlatformType while ignoring
        /// case.
        /// </summary>
        internal static unsafe List<string> GetFirmwareFilePathsForPlatformType(string devicePlatformType)
        {
            var pathToHwVersionTool = AppPathHelper.GetAppPath("Tobii.EyeX.Engine.exe");
            // Drops the last two characters, then everything from the last backslash on, and
            // appends the folder name. For example, "C:\A\B\x.exe" becomes "C:\A\B\x.e", then
            // "C:\A\B", then "C:\A\B\Tobii Firmware\".
            pathToHwVersionTool = pathToHwVersionTool.Substring(0, pathToHwVersionTool.Length - 2);
            pathToHwVersionTool = pathToHwVersionTool.Substring(0, pathToHwVersionTool.LastIndexOf("\\", StringComparison.Ordinal));
            pathToHwVersionTool += "\\Tobii Firmware\\";

            if (!Directory.Exists(pathToHwVersionTool))
            {
                // CheckUpgradeAvailable catches this exception and reports that no upgrade is
                // available.
                throw new IOException("Firmware directory '" + pathToHwVersionTool + "' do not exist. It should have been created by installer");
            }

            var firmwarePaths = Directory.GetFiles(pathToHwVersionTool, "*.tobiipkg");
            var firmwarePathsToReturn = new List<string>(firmwarePaths.Length);
            foreach (var path in firmwarePaths)
            {
                // Each file gets a new 256-byte buffer; the native parser writes the platform type
                // into it, and only the length reported by GetZeroTerminatedLength is decoded as
                // UTF-8.
                var platformType = new byte[256];
                // fixed pins the array so the pointer passed to native code stays valid during the
                // call.
                fixed (byte* fullPathBufPtr = platformType)
                {
                    NativeMethods.tobii_service_utils_parse_platform_type(path, (IntPtr)fullPathBufPtr, (uint)platformType.Length);
                }

                var platformTypeStr = Encoding.UTF8.GetString(platformType, 0, platformType.GetZeroTerminatedLength());

                // Both sides are lowercased, so the match ignores case.
                if (platformTypeStr.ToLower().Equals(devicePlatformType.ToLower()))
                {
                    firmwarePathsToReturn.Add(path);
                }
            }
            return firmwarePathsToReturn;
        }

        /// <summary>
        /// Keeps the version and path that compare highest. A later package replaces the current
        /// pick only when it is strictly newer, so on a tie the earlier path is kept. For example,
        /// versions "1.2", "1.10" and "1.10" select the first "1.10". An exception ends the scan
        /// but keeps the best version found so far. The method returns true only if a non-empty
        /// version was found.
        /// </summary>
        internal static unsafe bool TryGetLatestFirmware(List<string> firmwarePaths, out string latestVersion, out string latestFirmwarePath)
        {
            latestVersion = string.Empty;
            latestFirmwarePath = string.Empty;

            try
            {
                foreach (var firmwarePath in firmwarePaths)
                {
                    var firmwareVersion = new byte[256];
                    fixed (byte* fullPathBufPtr = firmwareVersion)
                    {
                        NativeMethods.tobii_service_utils_parse_firmware_version(firmwarePath, (IntPtr)fullPathBufPtr, (uint)firmwareVersion.Length);
                    }

                    var firmwareVersionStr = Encoding.UTF8.GetString(firmwareVersion, 0, firmwareVersion.GetZeroTerminatedLength());

                    // The first non-empty version is taken without comparing. An empty parsed
                    // version never replaces one that is already set, because the ordinal fallback
                    // ranks "" below it.
                    if (string.IsNullOrEmpty(latestVersion) || (CompareFirmwareVersions(latestVersion, firmwareVersionStr) < 0))
                    {
                        latestVersion = firmwareVersionStr;
                        latestFirmwarePath = firmwarePath;
                    }
                }
            }
            catch (Exception)
            {
                //Ignored
            }

            return !string.IsNullOrEmpty(latestVersion);
        }

        /// <summary>
        /// Returns a negative, zero or positive difference, not only -1, 0 or 1. The leading
        /// numbers are compared as integers. When they are equal, one separator character is
        /// skipped on each side and the rest is compared recursively. When neither version starts
        /// with a usable number, or only the first one does, the whole strings are compared by
        /// ordinal order.
        /// </summary>
        internal static int CompareFirmwareVersions(string currentFirmwareVersion, string latestFirmwareVersion)
        {
            var currentNDigitLength = GetNumberOfDigitsAtStart(currentFirmwareVersion);
            var latestNDigitLength = GetNumberOfDigitsAtStart(latestFirmwareVersion);
            if (currentNDigitLength > 0 && latestNDigitLength > 0)
            {
                int firstCurrentDigit = 0;
                int firstLatestDigit = 0;
                // If either digit run does not fit in an int, TryParse fails and the whole strings
                // are compared by ordinal order.
                if (!(int.TryParse(currentFirmwareVersion.Substring(0, currentNDigitLength), out firstCurrentDigit) &&
                      int.TryParse(latestFirmwareVersion.Substring(0, latestNDigitLength), out firstLatestDigit)))
                    return string.CompareOrdinal(currentFirmwareVersion, latestFirmwareVersion);
                if (firstCurrentDigit != firstLatestDigit)
                {
                    // For example, "2.0" against "10.0" returns 2 - 10 = -8.
                    return firstCurrentDigit - firstLatestDigit;
                }
                else
                {
                    try
                    {
                        // Skips the character after the digits, such as '.' or '-'. When the
                        // digits run to the end of the string, this index is out of range; the
                        // catch then falls through to the ordinal compare below. For example, "1"
                        // against "1.0" gives a negative result that way.
                        if (currentFirmwareVersion[currentNDigitLength] != 0)
                            currentNDigitLength++;
                        if (latestFirmwareVersion[latestNDigitLength] != 0)
                            latestNDigitLength++;
                        return CompareFirmwareVersions(
                            currentFirmwareVersion.Substring(currentNDigitLength,
                                currentFirmwareVersion.Length - currentNDigitLength),
                            latestFirmwareVersion.Substring(latestNDigitLength,
                                latestFirmwareVersion.Length - latestNDigitLength));
                    }
                    catch (Exception)
                    {
                        //Ignored
                    }
                }
            }
            else if (latestNDigitLength > 0)
            {
                // Only the second version starts with a number, so the first counts as older. For
                // example, "" or "beta" against "2.0" returns -1.
                return -1;
            }
            // Reached when neither version starts with a number, when only the first does, or when
            // the recursive branch threw.
            return string.CompareOrdinal(currentFirmwareVersion, latestFirmwareVersion);
        }

        /// <summary>
        /// Returns how many digits start the string, but only when they are followed by '.',
        /// '\0' or the end of the string. A '-' returns the count so far at once, even zero. A run
        /// followed by any other character gives 0.
        /// </summary>
        private static int GetNumberOfDigitsAtStart(string buf)
        {
            var nDigits = 0;
            foreach (var c in buf)
            {
                if (c == '-')
                {
                    return nDigits;
                }
                if (c < '0' || c > '9')
                {
                    break;
                }
                nDigits++;
            }
            // A digit run followed by any character other than '.' or '\0' counts as 0 here. The
            // caller then falls back to an ordinal string compare for that part.
            if (nDigits < buf.Length
                && (buf[nDigits] != 0 && buf[nDigits] != '.'))
            {
                return 0;
            };
            return nDigits;
        }
    }
}



namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// A shared MEF part for a built-in tracker. It accepts hardware whose generation starts with
    /// Generation.EyeXLite and publishes three fixed values.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    public class LovelandTrackerStateComponent : GenericTrackerStateComponentBase
    {
        [ImportingConstructor]
        public LovelandTrackerStateComponent([Import(typeof(IStateComponentManager))] IStateGetter stateGetter) : base(stateGetter)
        {
            // The paths are readonly, so they can only be set here, and they must be set before
            // the AddValueByGetter calls below use them.
            ServiceChannelPropertyPath = "component.tracker.capabilities.serviceChannel";
            IsBuiltInPropertyPath = "component.tracker.physical.isBuiltIn";
            GazeCapabilityPropertyPath = "component.tracker.capabilities.gaze";

            // Each getter ignores its argument. The values are constant: service channel true,
            // built-in true, gaze capability false.
            AddValueByGetter<bool>(ServiceChannelPropertyPath, _ => ServiceChannel);
            AddValueByGetter<bool>(IsBuiltInPropertyPath, _ => true);
            AddValueByGetter<bool>(GazeCapabilityPropertyPath, _ => false);
        }

        protected readonly PropertyPath ServiceChannelPropertyPath;
        protected readonly PropertyPath IsBuiltInPropertyPath;
        protected readonly PropertyPath GazeCapabilityPropertyPath;

        public bool ServiceChannel => true;
        public override string HardwareType => EyeTracking.StateComponents.HardwareType.EyeXLite;

        /// <summary>
        /// Only the lowercased generation's prefix decides the match; model is not used.
        /// </summary>
        protected override bool HardwareIsProperType(string generation, string model)
        {
            return generation.ToLowerInvariant().StartsWith(Generation.EyeXLite);
        }        
    }
}

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// A shared MEF part that publishes an Is3FirmwareUpgradeStatusNotifier at
    /// component.tracker.fwUpgradeHandler. It is eligible only for trackers whose hardwareType is
    /// H5.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    internal class NotifyOnlyFirmwareUpgradeComponent : ValueStateComponentBase
    {
        private readonly IStateComponentManager _stateComponentManager;
        private readonly IStateManager _stateManager;
        private readonly IFirmwareUpgradeStateSignaller _firmwareUpgradeStateSignaller;
        private Is3FirmwareUpgradeStatusNotifier _handler;
        private readonly ITetServerStatusProvider _tetServerStatusProvider;
        [ImportingConstructor]
        public NotifyOnlyFirmwareUpgradeComponent([Import] IStateComponentManager stateComponentManager,
            [Import] IStateManager stateManager,
            [Import] IFirmwareUpgradeStateSignaller firmwareUpgradeStateSignaller,
            [Import] ITetServerStatusProvider tetServerStatusProvider)
        {
            _stateComponentManager = stateComponentManager;
            _stateManager = stateManager;
            _firmwareUpgradeStateSignaller = firmwareUpgradeStateSignaller;
            _tetServerStatusProvider = tetServerStatusProvider;
            AddNeededPath("component.tracker.platform.hardwareType".Path(), true);
            // The lambda reads _handler each time it runs, so once construction is done it returns
            // the notifier created at the end of the constructor.
            AddValueByGetter("component.tracker.fwUpgradeHandler".Path(), _ => _handler);

            Rank = 2000;
            _handler = new Is3FirmwareUpgradeStatusNotifier(_tetServerStatusProvider, _firmwareUpgradeStateSignaller);
        }

        /// <summary>
        /// Reads the hardware type at "{" + param + "}.component.tracker.platform.hardwareType".
        /// For example, param "abc" reads "{abc}.component.tracker.platform.hardwareType". It never
        /// sets an evaluation error.
        /// </summary>
        public override bool EvaluateEligibility(string param,
            out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return _stateComponentManager.GetStateValue<string>("{" + param + "}.component.tracker.platform.hardwareType") == HardwareType.H5;
        }
    }
}

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// Acts as the state provider for configuration.screenPlanes and observes the screenPlanes add
    /// signal. It keeps its configurations in memory only.
    /// </summary>
    public class ScreenConfigurationProvider : IStateProvider, IStateGetter, IStateObserver
    {

        // state paths
        private static readonly string ScreenPlanesPath = "configuration.screenPlanes";
        /// <summary>
        /// Set as an empty state bag whenever configurations are added or replaced.
        /// </summary>
        private static readonly string ScreenPlanesChangedPath = "signal.configuration.screenPlanes.changed";
        /// <summary>
        /// StateChanged acts on this path only when the leaf node is "add".
        /// </summary>
        private static readonly string ScreenPlanesAddPath = "signal.configuration.screenPlanes.add";

        /// <summary>
        /// The first default resource, searched as a directory for .json and .txt files.
        /// </summary>
        public static readonly string CustomScreenPlanesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Tobii\\Tobii Interaction\\ScreenPlanes";
        /// <summary>
        /// The second default resource: a single file in the folder of the running assembly.
        /// </summary>
        public static readonly string PredefinedScreenPlanesFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\predefinedscreenplanes.txt";
        /// <summary>
        /// Static initializers run in text order, so both paths above are set before this list is
        /// built. The order matters: at startup, when configurations collide, the earlier one is
        /// kept, so custom planes win over predefined ones.
        /// </summary>
        public static readonly List<string> defaultScreenPlaneResourcesInPriorityOrder = new List<string> { CustomScreenPlanesDirectory, PredefinedScreenPlanesFile };

        // properties
        private static readonly List<PropertyPath> _providesPaths = new List<PropertyPath> { ScreenPlanesPath, ScreenPlanesChangedPath };
        /// <summary>
        /// The strings become PropertyPath values through an implicit conversion.
        /// </summary>
        private static readonly List<PropertyPath> _observesPaths = new List<PropertyPath> { ScreenPlanesAddPath };

        /// <summary>
        /// The key read from each resource file, and also the prefix for query subpaths in
        /// GetState.
        /// </summary>
        private const string ScreenPlanesProperty = "screenPlanes";

        // (resource = file path or file path + index -> data bag)
        private class ScreenPlaneResource
        {
            /// <summary>
            /// Source is the file the plane came from. Resource is that path plus the plane's
            /// index, such as "a.json[0]", and is used only in log messages.
            /// </summary>
            public readonly string Source;
            public readonly string Resource;
            public readonly IPropertyBag Data;

            public ScreenPlaneResource(string source, string resource, IPropertyBag data)
            {
                Source = source;
                Resource = resource;
                Data = data;
            }
        }

        /// <summary>
        /// A copy of the constructor argument; a null argument gives an empty list, so no resources
        /// are loaded.
        /// </summary>
        private readonly List<string> _screenPlaneResourcesInPriorityOrder;
        private readonly IStateManager _stateManager;

        public ScreenConfigurationProvider(IStateManager stateManager) : this(stateManager, defaultScreenPlaneResourcesInPriorityOrder)
        {
        }

        /// <summary>
        /// Only AddScreenPlane adds to this list, in insertion order; GetState filters it.
        /// </summary>
        private readonly List<ScreenPlaneConfiguration> _screenPlaneConfigurations = new List<ScreenPlaneConfiguration>();

        /// <summary>
        /// Registers itself with the state manager, then loads every plane found without overriding
        /// earlier ones. It sends a single changed signal, and only if at least one plane was
        /// added.
        /// </summary>
        public ScreenConfigurationProvider(IStateManager stateManager, IEnumerable<string> screenPlaneResourcesInPriorityOrder)
        {
            _stateManager = stateManager;

            // Add provider and observer to state manager
            _stateManager.AddProvider(this);
            _stateManager.AddObserver(this);

            // Setup screen plane resources
            _screenPlaneResourcesInPriorityOrder = (screenPlaneResourcesInPriorityOrder != null) ? screenPlaneResourcesInPriorityOrder.ToList() : new List<string>();

            // Add screen planes from resources in priority order
            TryCreateScreenPlaneDirectoryIfNonExistent();
            int screenPlaneChanges = 0;
            foreach (var screenPlane in EnumerateScreenPlanes())
            {
                try
                {
                    // false keeps any earlier metadata-equivalent configuration, so a later plane
                    // that collides is rejected.
                    if (AddScreenPlane(screenPlane.Data, false))
                    {
                        this.LogInfo("ScreenConfigurationProvider: Added screen plane defined in '" + screenPlane.Resource + "'");
                        screenPlaneChanges++;
                    }
                    else
                    {
                        this.LogWarning("ScreenConfigurationProvider: Ignored screen plane in '" + screenPlane.Resource + " since it is colliding with a previously defined screen planes meta data");
                    }
                }
                catch (Exception e)
                {
                    // Parse errors are logged only for a source listed directly as a resource, or
                    // for a file under the custom directory. For example, a bad file in another
                    // listed directory has a Source that is neither, so its error is dropped
                    // without a log entry.
                    if (_screenPlaneResourcesInPriorityOrder.Contains(screenPlane.Source) || screenPlane.Source.Contains(CustomScreenPlanesDirectory))
                    {
                        this.LogError("ScreenConfigurationProvider: Failed to parse screen plane definition in " + screenPlane.Resource + " due to:" + e.Message);
                    }
                }
            }

            // Emit a screen planes changed signal if new screen planes were added
            if (screenPlaneChanges > 0) SignalScreenPlanesChanged();
        }

        /// <summary>
        /// Only tries when the custom directory is one of the resources. Any failure is logged and
        /// does not stop construction.
        /// </summary>
        private void TryCreateScreenPlaneDirectoryIfNonExistent()
        {
            try
            {
                if (_screenPlaneResourcesInPriorityOrder.Contains(CustomScreenPlanesDirectory) && !Directory.Exists(CustomScreenPlanesDirectory))
                {
                    this.LogInfo("ScreenConfigurationProvider: Custom screen planes directory '" + CustomScreenPlanesDirectory + "' do net exist. Will attempt to create directory");
                    if (!Directory.CreateDirectory(CustomScreenPlanesDirectory).Exists)
                    {
                        throw new IOException("CreateDirectory failed");
                    }
                    this.LogInfo("ScreenConfigurationProvider: Successfully created custom screen planes directory: '" + CustomScreenPlanesDirectory + "'");
                }
            }
            catch (Exception e)
            {
                this.LogInfo("ScreenConfigurationProvider: Unable to create custom screen planes directory: " + CustomScreenPlanesDirectory + " due to: " + e.Message + ". User will need to create it manually.");
            }
        }

        /// <summary>
        /// Builds the full list before returning it. A file that is not valid JSON is skipped, and
        /// its error is logged only when the path itself is a listed resource. Each IPropertyBag
        /// element of the file's screenPlanes array becomes one resource; elements that are not
        /// bags are skipped and use no index.
        /// </summary>
        private IEnumerable<ScreenPlaneResource> EnumerateScreenPlanes()
        {
            List<string> filePaths = ListUniqueScreenPlaneResourceFiles();

            var screenPlaneResources = new List<ScreenPlaneResource>();

            // Scan unique resources
            foreach (string path in filePaths)
            {
                this.LogInfo("ScreenConfigurationProvider: Found screen plane resource '" + path + "'");
                IPropertyBag propertyBag;

                try
                {
                    propertyBag = JsonPropertyBag.FromFile(path);
                }
                catch (Exception e)
                {
                    if (_screenPlaneResourcesInPriorityOrder.Contains(path))
                    {
                        this.LogError("ScreenConfigurationProvider: Failed to read '" + path + "' due to an incorrect json syntax: " + e.Message);
                    }
                    continue;
                }

                IProperty screenPlanes;
                // ValueType must equal typeof(IEnumerable) exactly; any other type for
                // screenPlanes means the file adds no planes.
                if (propertyBag.TryGetProperty(ScreenPlanesProperty, out screenPlanes) && screenPlanes.ValueType == typeof (IEnumerable))
                {
                    int screenPlaneCounter = 0;
                    var screenPlaneData = screenPlanes.GetConvertedValue<IEnumerable>();
                    foreach (IPropertyBag screenPlaneBag in screenPlaneData.OfType<IPropertyBag>())
                    {
                        // For example, a file "p.json" with three bag elements gives the resources
                        // "p.json[0]", "p.json[1]" and "p.json[2]".
                        screenPlaneResources.Add(new ScreenPlaneResource(path, path + "[" + screenPlaneCounter++ + "]", screenPlaneBag));
                    }
                }
            }

            return screenPlaneResources;
        }

        /// <summary>
        /// Scans directories and list files using file type filter, traversing the screen plane directory paths in priority order.
        /// File paths that already have been added from a previous screen plane directory will be dropped, and the first occurance of a file will be preserved.
        /// </summary>
        /// <returns>A list of unique screen plane resource files in priority order</returns>
        private List<string> ListUniqueScreenPlaneResourceFiles()
        {
            var filePaths = new List<String>();

            foreach (var searchPath in _screenPlaneResourcesInPriorityOrder)
            {
                if (Directory.Exists(searchPath))
                {
                    var newPaths = 0;
                    // Only top-level files are kept, and only those ending in .json or .txt, in
                    // any letter case.
                    var pathsInDirectory = Directory.EnumerateFiles(searchPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ||
                                                                                                                                 s.EndsWith(".txt", StringComparison.OrdinalIgnoreCase));
                    foreach (var pathInDirectory in pathsInDirectory)
                    {
                        // Duplicates are found by exact string match of full paths, so the first
                        // resource that lists a file keeps it.
                        if (!filePaths.Contains(pathInDirectory))
                        {
                            filePaths.Add(pathInDirectory);
                            newPaths++;
                        }
                    }

                    this.LogInfo("ScreenConfigurationProvider: Scanning screen plane resource directory '" + searchPath + "' contained " + newPaths + " relevant file(s)");
                }
                else if (File.Exists(searchPath) && !filePaths.Contains(searchPath))
                {
                    filePaths.Add(searchPath);
                }
                else if (Path.HasExtension(searchPath))
                {
                    this.LogError("ScreenConfigurationProvider: The screen explicitly defined plane resource: '" + searchPath + "' does not exist");
                }
            }
            return filePaths;
        }

        /// <summary>
        /// Only a leaf of the form Q(...) gets a result; any other path yields a completed task
        /// with null. Clauses of the form "subPath op value" are combined with AND and each one
        /// narrows the configurations. The result is set only when exactly one configuration
        /// matches; no match or several matches give null.
        /// </summary>
        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            IStateBag result = null;
            var path = pathToState.Leaf().Path;

            if (path.StartsWith("Q("))
            {
                // Drops the leading "Q(" and the last character, and turns "__" into ".". For
                // example, `Q(a__b=="X Y")` becomes `a.b=="X Y"`.
                var query = path.Substring(2, path.Length - 3).Replace("__", ".");

                // Group 1 is the subpath, group 2 the operator, group 3 an unquoted value and
                // group 4 a quoted one. In the example, the groups are "a.b", "==" and "X Y".
                var matches = Regex.Matches(query, @"([\w\.]+) *([!=<>]+) *(?:([^"" !=<>]+)|(?:""([^""]*)""))");
                if (Regex.Matches(query, @"(&&|\|\|)").Cast<Match>().Any(combiner => combiner.Value.Equals("||")))
                {
                    throw new NotImplementedException("Support for || (logical OR) is not yet implemented for state queries");
                }

                // A query with no parseable clause returns null, not every configuration.
                if (matches.Count == 0)
                    return Task.FromResult<IStateBag>(null);

                // Starts from the field itself, but each Where(...).ToList() below makes a new
                // list, so the stored configurations are never changed.
                var matchingConfigurations = _screenPlaneConfigurations;
                foreach (Match match in matches)
                {
                    if (matchingConfigurations.IsEmpty())
                        break;

                    var subPath = match.Groups[1];
                    var op = match.Groups[2];
                    // The value is lowercased here and the configuration's value below, so the
                    // comparison ignores case; in the example, the value becomes "x y".
                    var valueToCompare = (match.Groups[3].Success ? match.Groups[3] : match.Groups[4]).Value.ToLowerInvariant();

                    matchingConfigurations = matchingConfigurations.Where(configuration =>
                    {
                        var value = StateBag.CreateForValue(ScreenPlanesProperty, configuration.Dependencies).GetValueOrFallback<object>("screenPlanes." + subPath.Value, null);
                        // A configuration without the property fails every clause, including "!=".
                        if (value == null) return false;
                        value = value.ToString().ToLowerInvariant();
                        switch (op.Value)
                        {
                            case "==":
                                return value.Equals(valueToCompare);
                            case "!=":
                                return !value.Equals(valueToCompare);
                            default:
                                // Any other operator the regex accepts, such as "<" or ">=",
                                // rejects all configurations.
                                return false;
                        }
                    }).ToList();
                }

                // Several matches are only logged, with each configuration's ToString on its own
                // line; the result stays null.
                if (matchingConfigurations.Count() > 1)
                {
                    var builder = new StringBuilder();
                    foreach (var match in matchingConfigurations)
                    {
                        if (builder.Length > 0)
                            builder.Append('\n');
                        builder.Append(match);
                    }
                    this.LogWarning("Duplicate screen plane configurations found for '" + pathToState.Path + ":\n" + builder);
                }

                if (matchingConfigurations.Count() == 1)
                    result = StateBag.CreateForValue(pathToState, matchingConfigurations.First());
            }

            // Work is done synchronously and wrapped in an already completed task.
            return Task.FromResult(result);
        }

        public IEnumerable<PropertyPath> ProvidesPaths
        {
            get { return _providesPaths; }
        }

        public IEnumerable<PropertyPath> ObservesPaths
        {
            get { return _observesPaths; }
        }

        public bool IsStore
        {
            get { return true; }
        }

        /// <summary>
        /// Ignores any change whose leaf is not "add". The payload is read as a property bag under
        /// "add". It is added with override, so it replaces a metadata-equivalent configuration,
        /// and a changed signal follows. A ScreenPlaneParseException is logged; other exceptions
        /// reach the caller.
        /// </summary>
        public void StateChanged(IStateBag stateBag)
        {
            if (!stateBag.RepresentsNode.Leaf().Path.Equals("add"))
                return;

            var propertyBag = stateBag.Data.GetValueOrDefault<IPropertyBag>("add");
            if (propertyBag == null)
            {
                this.LogWarning("Add failed due to invalid format");
                return;
            }

            try
            {
                // With override set, AddScreenPlane always returns true, so its result is not
                // checked.
                AddScreenPlane(propertyBag, true);
                SignalScreenPlanesChanged();
            }
            catch (ScreenPlaneParseException e)
            {
                this.LogWarning("Add failed due to parse error: " + e.Message);
            }
        }

        private void SignalScreenPlanesChanged()
        {
            // The changed signal carries no data; it is an empty bag at the changed path.
            _stateManager.SetState(StateBag.CreateEmpty(ScreenPlanesChangedPath));
        }

        /// <summary>
        /// Parsing happens before the list is touched, so a parse exception leaves the list
        /// unchanged. With override, the first metadata-equivalent configuration is removed and the
        /// new one is appended at the end. Without override, the new one is appended only when
        /// nothing collides. Returns true when the new configuration was appended.
        /// </summary>
        private bool AddScreenPlane(IPropertyBag bag, bool overrideExistingConfiguration)
        {
            var config = new ScreenPlaneConfiguration();
            config.ParseFromPropertyBag(bag);

            var existingConfig = _screenPlaneConfigurations.FirstOrDefault(configuration => configuration.IsMetaDataEquivalentTo(config));
            var isCollidingWithExistingConfig = existingConfig != null;

            if (overrideExistingConfiguration)
            {
                if (isCollidingWithExistingConfig)
                    _screenPlaneConfigurations.Remove(existingConfig);
                _screenPlaneConfigurations.Add(config);
                return true;
            }
            else
            {
                if (!isCollidingWithExistingConfig)
                {
                    _screenPlaneConfigurations.Add(config);
                    return true;
                }
                return false;
            }
        }
    }
}
