/*
 * Persists a memory-cached state store as JSON and, when a defaults path is given, its default
 * store as a second JSON file. The change hooks push into two subjects whose Rx pipelines batch
 * changes into delayed writes, while Save writes both files at once. Loading parses a file into a
 * property bag and splits it into top-level properties. Each property replaces the existing store
 * entry under the shortest key that RepresentsSubsetOf its node. With defaults, the save file
 * holds only what UniqueIntersection keeps against the defaults, and MergeLoad unions that back
 * with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Framework.States;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Server.Common
{
    public class SimpleJsonStateStore : MemoryCachedSimpleStateStoreBase
    {
        /// <summary>
        /// Whether defaults exist is passed to the base from whether a defaults path was given;
        /// every later defaults branch tests that same path.
        /// </summary>
        public SimpleJsonStateStore(string savePath, string defaultsPath, IStateResetter resetTarget)
            : base(resetTarget, !defaultsPath.IsNullOrEmpty())
        {
            _savePath = savePath;
            _defaultsPath = defaultsPath;

            // Fires once after one second with no further change, and each new change restarts
            // that second.
            var storeChanged = _saveSubject.Throttle(TimeSpan.FromMilliseconds(1000)).Take(1);
            // Fires once, three seconds after the first change of a cycle, so a steady stream of
            // changes is still saved.
            var saveDelay = _saveSubject.Delay(TimeSpan.FromMilliseconds(3000)).Take(1);

            // Amb keeps whichever source fires first, and Repeat starts a new cycle. Example:
            // changes at 0, 0.5 and 1.2 s save at 2.2 s, while a change every 0.5 s saves at 3 s.
            storeChanged.Amb(saveDelay)
                     .Do(_ => SaveStore())
                     .Repeat()
                     .Subscribe()
                     .AddToDisposable(_subscriptions);

            // There is no upper bound here: changes that arrive less than a second apart keep
            // postponing the defaults write.
            _saveDefaultsSubject.Throttle(TimeSpan.FromMilliseconds(1000))
                                .Do(_ => SaveDefaultStore())
                                .Subscribe()
                                .AddToDisposable(_subscriptions);
        }

        /// <summary>
        /// The parent directory is created before the file check, and a missing file gets "{}" so
        /// that it parses as an empty bag; an existing file is left as it is.
        /// </summary>
        public static void CreateEmptyJsonFileIfPathNotExists(string path)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }

            if (path.IsNullOrEmpty() || File.Exists(path))
            {
                return;
            }

            using (StreamWriter w = File.CreateText(path))
            {
                w.WriteLine("{}");
                w.Flush();
            }
        }

        /// <summary>
        /// A defaults path is required. A defaults read failure is logged and rethrown, while a
        /// save-file read failure is only logged.
        /// </summary>
        public void MergeLoad()
        {
            IPropertyBag loadedDefaults = null;
            IPropertyBag loadedValues = null;

            if (_defaultsPath.IsNullOrEmpty())
            {
                throw new Exception("Cannot merge load when default path is missing");
            }

            try
            {
                CreateEmptyJsonFileIfPathNotExists(_defaultsPath);
                loadedDefaults = JsonPropertyBag.FromFile(_defaultsPath);
                SetDefaultStates(loadedDefaults);
                this.LogDebug("Loaded default state. (" + this + ")");
            }
            catch (Exception e)
            {
                this.LogError("Error trying to load default states. (" + this + ")", e);
                throw;
            }

            try
            {
                CreateEmptyJsonFileIfPathNotExists(_savePath);
                loadedValues = JsonPropertyBag.FromFile(_savePath);
                this.LogDebug("Loaded saved state. (" + this + ")");
            }
            catch (Exception e)
            {
                this.LogError("Error trying to load saved states. (" + this + ")", e);
            }

            // This is null only when the save file failed to load; a copy of the defaults is then
            // used, and the save file is rewritten from it below.
            loadedValues = loadedValues ?? loadedDefaults.CreateDeepCopy();

            // This is the same reduction SaveStore uses, so it matches what the save file holds,
            // and it is written back at the end.
            var removed = loadedValues.UniqueIntersection(loadedDefaults);
            var added = removed.Union(loadedDefaults).CreateDeepCopy();

            SetStates(added);
            SavePropertyBagToFile(removed, _savePath);
        }

        /// <summary>
        /// Defaults are ignored here, and if the file cannot be read, no state changes.
        /// </summary>
        public void Load()
        {
            IPropertyBag loadedValues = null;

            try
            {
                CreateEmptyJsonFileIfPathNotExists(_savePath);
                loadedValues = JsonPropertyBag.FromFile(_savePath);
                this.LogDebug("Loaded saved state. (" + this + ")");
            }
            catch (Exception e)
            {
                this.LogError("Error trying to load saved state. (" + this + ")", e);
            }

            if (loadedValues != null)
            {
                SetStates(loadedValues);
            }
        }

        /// <summary>
        /// Writes both files immediately, bypassing the timers; a pending timed save still runs
        /// later.
        /// </summary>
        public void Save()
        {
            SaveStore();
            SaveDefaultStore();
        }

        private void SaveStore()
        {
            // Serializes writes to the save file between the timer pipeline and Save.
            lock (_saveLock)
            {
                MutablePropertyBag storeBag = CreateBagFromStore(Store);
                IPropertyBag storeDiff = storeBag;
                if (!_defaultsPath.IsNullOrEmpty())
                {
                    MutablePropertyBag defaultStore = CreateBagFromStore(DefaultStore);
                    storeDiff = storeBag.UniqueIntersection(defaultStore);
                }
                SavePropertyBagToFile(storeDiff, _savePath);
            }
        }

        private void SaveDefaultStore()
        {
            if (_defaultsPath.IsNullOrEmpty())
            {
                return;
            }

            // A separate lock, so the two files can be written concurrently.
            lock (_defaultSaveLock)
            {
                MutablePropertyBag storeBag = CreateBagFromStore(DefaultStore);

                SavePropertyBagToFile(storeBag, _defaultsPath);
            }
        }

        /// <summary>
        /// Errors are logged and never rethrown, so a failed write escapes neither Save nor the Rx
        /// pipelines.
        /// </summary>
        private void SavePropertyBagToFile(IPropertyBag bag, string savePath)
        {
            try
            {
                bag.ToFile(savePath);
            }
            catch (Exception e)
            {
                this.LogError("Error saving state. (" + this + ")", e);
            }
        }

        /// <summary>
        /// When CreateForValue returns null for a property, that property is logged and skipped,
        /// and the remaining properties are still passed to the adder.
        /// </summary>
        private void AddToStore(IPropertyBag propertyBag, Action<StateBag> adder)
        {
            ((MutablePropertyBag)propertyBag.CreateDeepCopy()).ForEach(property =>
            {
                var path = property.Key;
                var bag = property.Value;
                var failed = false;

                var stateBag = StateBag.CreateForValue(path, bag);

                if (stateBag == null)
                {
                    failed = true;
                    this.LogError("Error loading state for path " + path + ", data malformed. (" + this + ")");
                }

                if (!failed)
                {
                    adder(stateBag);
                }
            });
        }

        private void SetStates(IPropertyBag propertyBag)
        {
            AddToStore(propertyBag, stateBag =>
            {
                // If no key matches, the fallback is the empty path, and its length of 0 skips the
                // property.
                PropertyPath closestStoreRootPath = Store.Keys.Where(key => key.RepresentsSubsetOf(stateBag.RepresentsNode)).OrderBy(path => path.Length()).FirstOrFallback(string.Empty);
                if (closestStoreRootPath.Length() > 0)
                {
                    // Only the subtree at the matched key is stored, and only keys already present
                    // are updated; nothing is added.
                    IStateBag storeValue = stateBag.GetNode(closestStoreRootPath);
                    IStateBag previousValue;
                    if (Store.TryGetValue(closestStoreRootPath, out previousValue))
                    {
                        Store.TryUpdate(closestStoreRootPath, storeValue, previousValue);
                    }
                }
            });
        }

        private void SetDefaultStates(IPropertyBag propertyBag)
        {
            AddToStore(propertyBag, stateBag =>
            {
                PropertyPath closestStoreRootPath = DefaultStore.Keys.Where(key => key.RepresentsSubsetOf(stateBag.RepresentsNode)).OrderBy(path => path.Length()).FirstOrFallback(string.Empty);
                if (closestStoreRootPath.Length() > 0)
                {
                    IStateBag storeValue = stateBag.GetNode(closestStoreRootPath);
                    IStateBag previousValue;
                    if (DefaultStore.TryGetValue(closestStoreRootPath, out previousValue))
                    {
                        DefaultStore.TryUpdate(closestStoreRootPath, storeValue, previousValue);
                    }
                }
            });
        }

        /// <summary>
        /// For each entry, reads the "Data" bag, takes the value named by the key's leaf, and nests
        /// that value under the key's root and middle segments. Entries missing any of these pieces
        /// are skipped.
        /// </summary>
        private MutablePropertyBag CreateBagFromStore(IDictionary<PropertyPath, IStateBag> store)
        {
            MutablePropertyBag mutablePropertyBag = new MutablePropertyBag();
            foreach (KeyValuePair<PropertyPath, IStateBag> pair in store)
            {
                IProperty propertyBagProperty;
                if (pair.Value.ConvertToPropertyBag().TryGetProperty("Data", out propertyBagProperty))
                {
                    IMutablePropertyBag bag = propertyBagProperty.Value as IMutablePropertyBag;
                    if (bag != null)
                    {
                        string property = pair.Key.Leaf().Path;
                        IProperty outProperty;
                        if (bag.TryGetProperty(property, out outProperty))
                        {
                            object val = outProperty.Value;
                            if (pair.Key.Length() > 1)
                            {
                                MutablePropertyBag node1 = new MutablePropertyBag();
                                MutablePropertyBag values = node1;
                                // Taking Length() as the segment count, key x.y.z gives [y] here,
                                // producing x → y → z = value; a one-segment key x stores the
                                // value directly.
                                foreach (string key in pair.Key.Path.Split('.').Skip(1).Take(pair.Key.Length() - 2))
                                {
                                    MutablePropertyBag value = new MutablePropertyBag();
                                    node1.CreateProperty(key, value);
                                    node1 = value;
                                }
                                node1.CreateProperty(property, val);
                                mutablePropertyBag.CreateProperty(pair.Key.Root().Path, values);
                            }
                            else
                            {
                                mutablePropertyBag.CreateProperty(pair.Key.Root().Path, val);
                            }
                        }
                    }
                }
            }

            return mutablePropertyBag;
        }

        protected override Task OnStoreChanged()
        {
            // The subject is signalled from a thread-pool task rather than on the caller's thread.
            return Task.Run(() => _saveSubject.OnNext(Unit.Default));
        }

        protected override Task OnDefaultStoreChanged()
        {
            return Task.Run(() => _saveDefaultsSubject.OnNext(Unit.Default));
        }

        protected override void DisposeManagedResources()
        {
            // Pending timers are cancelled, so a change not yet saved is lost unless Save runs
            // first.
            _subscriptions.Dispose();
            base.DisposeManagedResources();
        }

        private readonly string _savePath;
        private readonly string _defaultsPath;
        private readonly object _saveLock = new object();
        private readonly object _defaultSaveLock = new object();
        private readonly Subject<Unit> _saveSubject = new Subject<Unit>();
        private readonly Subject<Unit> _saveDefaultsSubject = new Subject<Unit>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    }
}
