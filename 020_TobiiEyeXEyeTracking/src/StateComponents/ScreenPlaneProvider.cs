/*
 * Keeps an in-memory list of screen plane configurations, loads it from a storage backend at
 * construction, answers state queries against it and accepts additions at run time. The
 * constructor registers with the state manager, then reads every stored resource in priority
 * order. When two planes have equivalent metadata it keeps the first, and it raises one change
 * signal if anything was added. GetState parses a Q(...) leaf into comparisons joined by AND and
 * returns a bag only when exactly one configuration passes them all. StateChanged handles the add
 * signal by replacing any equivalent configuration, raising the change signal and persisting the
 * bag through storage on a worker thread.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States;

using System;
using System.Collections;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class ScreenPlaneProvider : IStateProvider, IStateGetter, IStateObserver
    {
        #region State paths

        /// <summary>
        /// Root of the state this provider serves; GetState answers only paths whose leaf is a
        /// Q(...) query.
        /// </summary>
        public static readonly string ScreenPlanesPath = "configuration.screenPlanes";
        /// <summary>
        /// Signal set with an empty bag whenever the configuration list changes; it carries no
        /// payload.
        /// </summary>
        public static readonly string ScreenPlanesChangedPath = "signal.configuration.screenPlanes.changed";
        /// <summary>
        /// Observed signal; StateChanged reacts only when the changed node's leaf is "add", and
        /// reads the new plane from the "add" property.
        /// </summary>
        public static readonly string ScreenPlanesAddPath = "signal.configuration.screenPlanes.add";

        /// <summary>
        /// Paths this provider reports to the state manager through ProvidesPaths.
        /// </summary>
        private static readonly List<PropertyPath> _providesPaths = new List<PropertyPath>
        {
            ScreenPlanesPath,
            ScreenPlanesChangedPath
        };

        private static readonly List<PropertyPath> _observesPaths = new List<PropertyPath>
        {
            ScreenPlanesAddPath,
        };

        #endregion

        private readonly IScreenPlaneStorage _screenPlaneStorage;
        private readonly IStateManager _stateManager;
        /// <summary>
        /// Live configuration list. Entries stay unique by IsMetaDataEquivalentTo because
        /// AddScreenPlane either skips or replaces an equivalent entry.
        /// </summary>
        private readonly List<ScreenPlaneConfiguration> _screenPlaneConfigurations = new List<ScreenPlaneConfiguration>();

        #region IStateProvider

        public IEnumerable<PropertyPath> ProvidesPaths
        {
            get { return _providesPaths; }
        }

        public IEnumerable<PropertyPath> ObservesPaths
        {
            get { return _observesPaths; }
        }

        public bool IsStore { get { return true; } }

        #endregion

        #region ctor

        /// <summary>
        /// Uses the built-in file storage, whose constructor also tries to create the default
        /// screen planes directory.
        /// </summary>
        public ScreenPlaneProvider(IStateManager stateManager) : this(stateManager, new DefaultScreenPlanePlaneStorage())
        { }

        /// <summary>
        /// Registers as provider and observer before loading, so the change signal raised at the
        /// end is on a path this instance already provides.
        /// </summary>
        public ScreenPlaneProvider(IStateManager stateManager, IScreenPlaneStorage screenPlaneStorage)
        {
            _stateManager = stateManager;
            _stateManager.AddProvider(this);
            _stateManager.AddObserver(this);

            _screenPlaneStorage = screenPlaneStorage;

            var nbScreenPlanesAdded = 0;
            foreach (var screenPlaneResource in screenPlaneStorage.EnumerateScreenPlanes())
            {
                // Only the file-name part goes into log messages; a null result from
                // GetFileNameWithoutExtension becomes an empty string.
                var readableSource = Path.GetFileNameWithoutExtension(screenPlaneResource.Source) ?? "";

                try
                {
                    // Passing false keeps whichever equivalent plane came first. Storage yields
                    // resources highest priority first, so a plane in the user directory wins over
                    // a predefined plane with the same metadata.
                    if (AddScreenPlane(screenPlaneResource.Data, false))
                    {
                        this.LogInfo("Added screen plane defined in '" + readableSource + "'");
                        nbScreenPlanesAdded++;
                    }
                    else
                    {
                        this.LogWarning("Ignored screen plane in '" + readableSource + " since it is colliding with a previously defined screen planes meta data");
                    }
                }
                catch (Exception e)
                {
                    // A bad resource is logged and skipped, so one faulty definition does not stop
                    // the others from loading.
                    this.LogWarning("Failed to parse screen plane definition in '" + readableSource + " due to", e);
                }
            }

            // One change signal covers the whole batch, and none is raised when nothing was added.
            if (nbScreenPlanesAdded > 0)
            {
                SignalScreenPlanesChanged();
            }
        }

        #endregion

        #region IStateProvider.GetState

        /// <summary>
        /// Answers only query leaves; any other leaf gives a completed task holding a null bag.
        /// </summary>
        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            IStateBag stateBag = null;
            var leaf = pathToState.Leaf().Path;

            if (!leaf.StartsWith("Q("))
            {
                // Not a query string, return null
                return Task.FromResult(stateBag);
            }

            // Strips the leading "Q(" and the final character, then turns "__" into dots. For
            // example, Q(meta__name=="abc") becomes meta.name=="abc".
            var query = leaf.Substring(2, leaf.Length - 3).Replace("__", ".");
            // Each match is one comparison. Group 1 is the dotted sub-path, group 2 the operator,
            // group 3 an unquoted value and group 4 a quoted value, which may contain spaces.
            var matches = Regex.Matches(query, "([\\w\\.]+) *([!=<>]+) *(?:([^\" !=<>]+)|(?:\"([^\"]*)\"))");
            // The combiners are only checked for ||; every comparison is treated as joined by AND.
            var combiners = Regex.Matches(query, "(&&|\\|\\|)").Cast<Match>();

            // A single || anywhere rejects the whole query with an exception rather than a null
            // result.
            if (combiners.Any(combiner => combiner.Value.Equals("||")))
            {
                throw new NotImplementedException("Support for || (logical OR) is not yet implemented for state queries");
            }

            // With no parsable comparison there is no filter, so the query yields nothing rather
            // than every plane.
            if (matches.Count == 0)
            {
                return Task.FromResult((IStateBag)null);
            }

            this.LogDebug(string.Format("Will try to match: [{0}] for #{1} screen planes", string.Join(", ", matches.Cast<Match>()), _screenPlaneConfigurations.Count));

            // First deeply check all queries from already found matching screen planes
            var matchingScreenPlanes = _screenPlaneConfigurations;
            // Each comparison narrows the previous result, which gives AND semantics, and the loop
            // stops early once nothing is left. ToList builds a new list on each pass, so the
            // field itself is never filtered.
            foreach(var screenPlaneMatch in matches.Cast<Match>())
            {
                if (matchingScreenPlanes.IsEmpty())
                {
                    break;
                }

                var subPath = screenPlaneMatch.Groups[1];
                var op = screenPlaneMatch.Groups[2];
                // Lower-casing both sides makes the comparison case-insensitive: "ABC" in the
                // query matches a stored "abc".
                var valueToCompare = (screenPlaneMatch.Groups[3].Success ? screenPlaneMatch.Groups[3] : screenPlaneMatch.Groups[4]).Value.ToLowerInvariant();
                matchingScreenPlanes = matchingScreenPlanes.Where(configuration =>
                {
                    // Wraps the configuration's dependencies under "screenPlanes" so the sub-path
                    // resolves against them, with an empty string as the fallback value.
                    var value = StateBag.CreateForValue("screenPlanes", configuration.Dependencies).GetValueOrFallback("screenPlanes." + subPath.Value, string.Empty);
                    value = value.ToString().ToLowerInvariant();
                    switch (op.Value)
                    {
                        case "==": return value.Equals(valueToCompare);
                        case "!=": return !value.Equals(valueToCompare);
                        // Any other operator the regex accepts, such as < or >=, rejects every
                        // plane.
                        default: return false;
                    }
                }).ToList();
            }
            
            // Ambiguity is only logged; with several matches no bag is returned.
            if (matchingScreenPlanes.Count > 1)
            {
                var combinedMessage = new StringBuilder();
                foreach(var matchingScreenPlane in matchingScreenPlanes)
                {
                    if (combinedMessage.Length > 0)
                    {
                        combinedMessage.Append('\n');
                    }

                    combinedMessage.Append(matchingScreenPlane);
                }
                this.LogWarning($"Multiple screen plane configuration matches found for '{pathToState.Path}:\n{combinedMessage}");
            }

            if(matchingScreenPlanes.Count == 1)
            {
                this.LogDebug($"Found matching screen plane: '{matchingScreenPlanes.First()}'");
                // The bag holds the matched configuration object itself, under the requested path.
                stateBag = StateBag.CreateForValue(pathToState, matchingScreenPlanes.First());
            }
            else
            {
                this.LogDebug("Did not find any matching screen planes");
            }

            return Task.FromResult(stateBag);
        }

        /// <summary>
        /// Helper class that reads screen explicitly defined resources from file and json property bags
        /// decorated with names similar to the file name + [#index], e.g. 'file.txt[0]'
        /// </summary>
        private class DefaultScreenPlanePlaneStorage : IScreenPlaneStorage
        {
            /// <summary>
            /// Used as section name in a json representation of screen plane specification.
            /// </summary>
            private const string ScreenPlanesProperty = "screenPlanes";
            /// <summary>
            /// Static, so every instance in this process serialises the read-modify-write of the
            /// persisted file.
            /// </summary>
            private static readonly object PersistWriteLock = new object();

            /// <summary>
            /// Also the folder that holds the persisted file, so planes saved at run time are
            /// loaded from here on the next start.
            /// </summary>
            private static readonly string DefaultScreenPlanesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Tobii\\Tobii Interaction\\ScreenPlanes";
            /// <summary>
            /// User supplied screen planes have higher priority than those in <see cref="DefaultScreenPlanesDirectory"/>
            /// </summary>
            private static readonly string UserScreenPlanesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Tobii Peltemex\\Tobii Interaction\\ScreenPlanes";
            /// <summary>
            /// Predefined screen planes are read last and have lowest priority
            /// </summary>
            private static readonly string PredefinedScreenPlanesFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\predefinedscreenplanes.txt";
            private static readonly string PathToPersistentScreenPlanes = Path.Combine(DefaultScreenPlanesDirectory, "persistedscreenplanes.txt");

            /// <summary>
            /// This order sets precedence: EnumerateScreenPlanes follows it, and the provider keeps
            /// the first equivalent plane it sees.
            /// </summary>
            private static readonly List<string> ScreenPlaneResourcesInPriorityOrder = new List<string>
            {
                UserScreenPlanesDirectory,
                DefaultScreenPlanesDirectory,
                PredefinedScreenPlanesFile
            };

            public DefaultScreenPlanePlaneStorage()
            {
                // Failures are only logged, so construction does not fail on a folder that cannot
                // be written.
                TryCreateScreenPlaneDirectoryIfNonExistent();
            }

            /// <summary>
            /// Reads each listed file into a property bag and returns one resource per property-bag
            /// element of its screenPlanes collection, labelled file[index].
            /// </summary>
            public IEnumerable<ScreenPlaneResource> EnumerateScreenPlanes()
            {
                var screenPlaneResourceFiles = ListUniqueScreenPlaneResourceFiles();
                var result = new List<ScreenPlaneResource>();
                foreach (var file in screenPlaneResourceFiles)
                {
                    this.LogDebug($"Found screen plane resource '{file}'");
                    IPropertyBag resourcePropertyBag;
                    try
                    {
                        // A file that fails to read as JSON is logged and skipped; the other files
                        // still load.
                        resourcePropertyBag = JsonPropertyBag.FromFile(file);
                    }
                    catch (Exception e)
                    {
                        this.LogWarning("Failed to read screen plane file due to an incorrect json syntax", e);
                        continue;
                    }

                    // Files without a screenPlanes collection contribute nothing and raise no
                    // warning.
                    if (resourcePropertyBag.TryGetProperty(ScreenPlanesProperty, out IProperty screenPlanesProperty)
                        && screenPlanesProperty.ValueType == typeof(IEnumerable))
                    {
                        var counter = 0;
                        // OfType drops elements that are not bags before counting, so the indices
                        // count only bag entries: [bag, 5, bag] gives [0] and [1].
                        foreach (IPropertyBag screenPlanePropertyBag in screenPlanesProperty.GetConvertedValue<IEnumerable>().OfType<IPropertyBag>())
                        {
                            result.Add(new ScreenPlaneResource(file, file + "[" + counter++ + "]", screenPlanePropertyBag));
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Merges the new plane into the persisted file: it reads all saved planes, drops any
            /// with equivalent metadata, appends the new one and rewrites the whole file.
            /// </summary>
            public void PersistScreenPlane(IPropertyBag screenPlaneBag)
            {
                lock(PersistWriteLock)
                {
                    var configurations = new List<ScreenPlaneConfiguration>();
                    // When no file exists yet, the result holds just the new plane.
                    if (File.Exists(PathToPersistentScreenPlanes))
                    {
                        foreach (IPropertyBag screenPlaneConfig in JsonPropertyBag.FromFile(PathToPersistentScreenPlanes).CreateDeepCopy().GetValue<IEnumerable>(ScreenPlanesProperty))
                        {
                            var screenPlane = new ScreenPlaneConfiguration();
                            screenPlane.ParseFromPropertyBag(screenPlaneConfig);
                            configurations.Add(screenPlane);
                        }
                    }

                    var newPersistedScreenPlane = new ScreenPlaneConfiguration();
                    newPersistedScreenPlane.ParseFromPropertyBag(screenPlaneBag);
                    var sameExistingPersistedScreenPlane = configurations.FirstOrDefault(x => x.IsMetaDataEquivalentTo(newPersistedScreenPlane));
                    if (sameExistingPersistedScreenPlane != null)
                    {
                        configurations.Remove(sameExistingPersistedScreenPlane);
                    }
                    // The replacement is appended, so the newest save is always last in the file.
                    configurations.Add(newPersistedScreenPlane);

                    var propertyBags = new List<IPropertyBag>();
                    foreach (var configuration in configurations)
                    {
                        propertyBags.Add(configuration.ConvertToPropertyBag());
                    }

                    // Overwrites the file with the full list, under the same screenPlanes section
                    // that EnumerateScreenPlanes reads.
                    new PropertyBagBuilder()
                        .Add(ScreenPlanesProperty, propertyBags)
                        .Build().ToFile(PathToPersistentScreenPlanes);
                }
            }

            /// <summary>
            /// Finds all possible screen plane resource files making sure the same resources does not
            /// show up multiple times using different absolute/relative references. Resources are
            /// returned in descending priority order, higher priority have lower indices.
            /// 
            /// See <see cref="ScreenPlaneResourcesInPriorityOrder"/>
            /// </summary>
            /// <returns>A unique set of screen plane resource specifications</returns>
            private IEnumerable<string> ListUniqueScreenPlaneResourceFiles()
            {
                // Duplicates are detected by ordinal string comparison, so only identical path
                // spellings collapse.
                var results = new List<string>();
                foreach (var specification in ScreenPlaneResourcesInPriorityOrder)
                {
                    this.LogDebug("Search screen plane source " + specification);
                    if (Directory.Exists(specification))
                    {
                        IEnumerable<string> files;
                        try
                        {
                            // Only top-level .json and .txt files are taken, with the extension
                            // matched case-insensitively.
                            files = Directory.EnumerateFiles(specification, "*.*", SearchOption.TopDirectoryOnly)
                                .Where(s =>
                                    s.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ||
                                    s.EndsWith(".txt", StringComparison.OrdinalIgnoreCase));
                        }
                        catch (Exception e)
                        {
                            this.LogWarning("Could not access directory", e);
                            continue;
                        }

                        var counter = 0;
                        foreach (var file in files)
                        {
                            if (!results.Contains(file))
                            {
                                results.Add(file);
                                counter++;
                            }
                        }

                        this.LogInfo("Scanning screen plane resource directory contained " + counter + " relevant file(s)");
                    }
                    else if (File.Exists(specification) && !results.Contains(specification))
                    {
                        results.Add(specification);
                    }
                    else if (Path.HasExtension(specification))
                    {
                        this.LogWarning("The screen explicitly defined plane resource does not exist");
                    }
                }

                return results.Distinct();
            }

            /// <summary>
            /// Creates directory for screen planes if its a custom user directory.
            /// 
            /// If it's not a custom directory, there is already a directory created by the installer. 
            /// </summary>
            private void TryCreateScreenPlaneDirectoryIfNonExistent()
            {
                try
                {
                    // Only the default directory is ever created here; the user directory is
                    // scanned only if it already exists.
                    if (ScreenPlaneResourcesInPriorityOrder.Contains(DefaultScreenPlanesDirectory) && !Directory.Exists(DefaultScreenPlanesDirectory))
                    {
                        this.LogInfo("Custom screen planes directory does not exist. Will attempt to create directory");
                        if (!Directory.CreateDirectory(DefaultScreenPlanesDirectory).Exists)
                        {
                            throw new IOException("CreateDirectory failed");
                        }

                        this.LogInfo("Successfully created custom screen planes directory");
                    }
                }
                catch (Exception ex)
                {
                    this.LogInfo("Unable to create custom screen planes directory: " + DefaultScreenPlanesDirectory + " due to: " + ex.Message + ". User will need to create it manually.");
                }
            }
        }

        #endregion

        #region IStateObserver

        /// <summary>IStateObserver</summary>
        public async void StateChanged(IStateBag stateBag)
        {
            // Signals on other leaves of the observed path are ignored.
            if(!stateBag.RepresentsNode.Leaf().Path.Equals("add"))
            {
                return;
            }

            // The plane definition is expected as a property bag under "add"; anything else is
            // rejected with a warning.
            var bag = stateBag.Data.GetValueOrDefault<IPropertyBag>("add");
            if (bag == null)
            {
                this.LogWarning("Add failed due to invalid format");
                return;
            }

            try
            {
                // Passing true replaces an equivalent plane, so run-time additions override planes
                // loaded at start-up.
                AddScreenPlane(bag, true);
                SignalScreenPlanesChanged();
            }
            catch (ScreenPlaneParseException e)
            {
                // Only parse errors are caught here.
                this.LogWarning("Add failed due to parse error", e);
            }

            try
            {
                // File I/O runs on a worker thread; as an async void handler, the caller does not
                // wait for it, and storage errors are only logged.
                await Task.Run(() => _screenPlaneStorage.PersistScreenPlane(bag));
            }
            catch (Exception e)
            {
                this.LogWarning("Could not persist run-time added screen plane", e);
            }
        }
        #endregion

        private void SignalScreenPlanesChanged()
        {
            // An empty bag on the changed path is the whole notification; it carries no list.
            _stateManager.SetState(StateBag.CreateEmpty(ScreenPlanesChangedPath));
        }

        /// <summary>
        /// Parses the bag and inserts the result while keeping entries unique by metadata. With
        /// override set, an equivalent entry is removed, the new one is appended and the method
        /// returns true. Without it, an equivalent entry blocks the add and the method returns
        /// false. Exceptions from parsing propagate to the caller.
        /// </summary>
        private bool AddScreenPlane(IPropertyBag bag, bool overrideExistingConfiguration)
        {
            var config = new ScreenPlaneConfiguration();
            config.ParseFromPropertyBag(bag);

            var existingConfiguration = _screenPlaneConfigurations.FirstOrDefault(
                existingConfig => existingConfig.IsMetaDataEquivalentTo(config));

            var alreadyExists = existingConfiguration != null;
            if (overrideExistingConfiguration)
            {
                if (alreadyExists)
                {
                    _screenPlaneConfigurations.Remove(existingConfiguration);
                }

                _screenPlaneConfigurations.Add(config);
                return true;
            }
            else
            {
                if (!alreadyExists)
                {
                    _screenPlaneConfigurations.Add(config);
                    return true;
                }
                return false;
            }
        }
    }
}
