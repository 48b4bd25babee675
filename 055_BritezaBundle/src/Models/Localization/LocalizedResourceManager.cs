/*
 * Finds XAML string tables embedded in an assembly's compiled resources, loads them per culture
 * and merges them into a WPF ResourceDictionary. SetSourceAssembly is called first to index the
 * embedded streams by culture. GetResourceDictionary parses a culture's streams on first use and
 * caches the result. ApplyResources picks a culture, sets the thread cultures and replaces the
 * dictionaries it merged last time with the chain for that culture. A culture name that fails to
 * parse or has no resources falls back to the default application language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Utils;

namespace Briteza.Bundle.Models.Localization
{
    public sealed class LocalizedResourceManager : DisposableBase
    {
        /// <summary>
        /// Cache of parsed dictionaries per culture; a culture enters it only after all of its
        /// streams have loaded.
        /// </summary>
        private readonly Dictionary<CultureInfo, ResourceDictionary> _loadedDictionaries;
        /// <summary>
        /// Dictionaries this manager merged into a target last time, kept so that the next
        /// ApplyResources can remove exactly those.
        /// </summary>
        private readonly List<ResourceDictionary> _appliedResources;
        private readonly ReaderWriterLockSlim _streamLock = new ReaderWriterLockSlim();
        private readonly ILogger _logger;
        private readonly CultureInfo _defaultCultureInfo;

        private Assembly _assembly;
        /// <summary>
        /// Maps each culture to its embedded XAML streams and stays empty until SetSourceAssembly
        /// fills it; the invariant culture comes from a plain "resources.xaml".
        /// </summary>
        private Dictionary<CultureInfo, List<Stream>> _availableResources;

        public LocalizedResourceManager(ILogger logger)
        {
            _logger = logger;
            _loadedDictionaries = new Dictionary<CultureInfo, ResourceDictionary>();
            _appliedResources = new List<ResourceDictionary>();
            _availableResources = new Dictionary<CultureInfo, List<Stream>>(1);
            _defaultCultureInfo = GetCulture(DefaultApplicationLanguage.Code);
        }

        public static Language DefaultApplicationLanguage => Languages.AmericanEnglish;

        /// <summary>
        /// Built fresh from the indexed resources on each read and leaves out the invariant
        /// culture, so only named cultures count as selectable.
        /// </summary>
        public ReadOnlyCollection<CultureInfo> AvailableCultures => _availableResources.Keys.Where(culture => !culture.Equals(CultureInfo.InvariantCulture)).ToList().AsReadOnly();

        public CultureInfo CurrentCulture { get; private set; }

        public void SetSourceAssembly(Assembly assembly)
        {
            _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
            // Replaces the index wholesale, but dictionaries already cached in _loadedDictionaries
            // are kept.
            _availableResources = GetResourceDictionaryStreams(_assembly);
        }

        public void ApplyResources(string culture, ResourceDictionary resources)
        {
            var cultureToApply = GetValidCulture(culture);

            // Set only after validation, so a request for an unavailable culture switches the
            // thread to the default culture.
            CurrentCulture = cultureToApply;
            Thread.CurrentThread.CurrentCulture = cultureToApply;
            Thread.CurrentThread.CurrentUICulture = cultureToApply;

            var loadedResources = new Stack<ResourceDictionary>();
            // Walks from the chosen culture up its parents until it reaches the invariant culture,
            // whose parent is itself, pushing each culture that has resources. Example: for
            // "de-AT" it pushes de-AT, then de, and stops at the invariant culture.
            while (!cultureToApply.Parent.Equals(cultureToApply))
            {
                var localizedResources = GetResourceDictionary(cultureToApply);
                if (localizedResources != null)
                {
                    loadedResources.Push(localizedResources);
                }
                cultureToApply = cultureToApply.Parent;
            }
            var invariantResources = GetResourceDictionary(CultureInfo.InvariantCulture);

            if (invariantResources != null)
            {
                loadedResources.Push(invariantResources);
            }

            // As with the pushes above, the default culture is only pushed when it has resources.
            var defaultResources = GetResourceDictionary(_defaultCultureInfo);
            if (defaultResources != null)
            {
                loadedResources.Push(defaultResources);
            }

            // Only the dictionaries this manager added last time are removed; any other merged
            // dictionaries in the target stay.
            foreach (var loaded in _appliedResources)
            {
                resources.MergedDictionaries.Remove(loaded);
            }
            _appliedResources.Clear();

            // Popping reverses the push order, so the default culture is merged first and the
            // chosen culture last; WPF searches merged dictionaries from the last added back, so
            // the most specific culture wins. For "de-AT" the order added is default, invariant,
            // de, de-AT.
            while (loadedResources.Count > 0)
            {
                var resource = loadedResources.Pop();
                _appliedResources.Add(resource);
                resources.MergedDictionaries.Add(resource);
            }
        }

        public ResourceDictionary GetResourceDictionary(CultureInfo culture)
        {
            // Parsing moves the shared stream positions, so reading is serialized. The cache check
            // runs inside the lock as well.
            _streamLock.EnterWriteLock();
            try
            {
                if (_loadedDictionaries.ContainsKey(culture))
                {
                    return _loadedDictionaries[culture];
                }

                // A culture with no indexed streams gives null rather than an empty dictionary,
                // and nothing is cached for it, so later calls check again.
                if (!_availableResources.ContainsKey(culture) || _availableResources[culture] == null)
                {
                    return null;
                }

                ResourceDictionary merged = null;
                foreach (var s in _availableResources[culture])
                {
                    if (s.CanSeek)
                    {
                        // The cached streams are read again on a later parse, and rewinding starts
                        // that parse from the beginning; a non-seekable stream is read from
                        // wherever it stands.
                        s.Position = 0;
                    }

                    ResourceDictionary dict;
                    try
                    {
                        dict = (ResourceDictionary)XamlReader.Load(s);

                        // The keys are copied to a list first because entries are replaced inside
                        // the loop.
                        foreach (var key in dict.Keys.Cast<object>().ToList())
                        {
                            var value = dict[key];
                            if (!(value is string))
                            {
                                // A LocalizedString entry is flattened to its Text, so callers
                                // only ever see strings; any other value type, including null,
                                // raises FileFormatException.
                                if (value is LocalizedString localizedString)
                                {
                                    dict[key] = localizedString.Text;
                                }
                                else
                                {
                                    throw new FileFormatException(string.Format("Resource file for '{0}' contains an unsupported type (type = '{1}')!",
                                        culture, value?.GetType()));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Exception loading xaml stream!", e);
                        // The exception propagates after logging, so one bad stream fails the
                        // whole culture and leaves it uncached.
                        throw;
                    }

                    // The first stream's dictionary becomes the merged result, and later streams are
                    // added into it. It is cached only after every stream has loaded.
                    if (merged == null)
                    {
                        merged = dict;
                    }
                    else
                    {
                        foreach (var key in dict.Keys)
                        {
                            try
                            {
                                // Keys from later streams are added into the first stream's
                                // dictionary; an exception from Add is logged and rethrown,
                                // leaving the culture uncached.
                                merged.Add(key, dict[key]);
                            }
                            catch (Exception e)
                            {
                                _logger.Error($"Exception adding key '{key}'!", e);
                                throw;
                            }
                        }
                    }
                }
                _loadedDictionaries[culture] = merged;
                return merged;
            }
            finally
            {
                _streamLock.ExitWriteLock();
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // After this, GetResourceDictionary and so ApplyResources throw, since entering a
                // disposed ReaderWriterLockSlim raises ObjectDisposedException.
                _streamLock.Dispose();
            }
            base.Dispose(disposeManaged);
        }

        private Dictionary<CultureInfo, List<Stream>> GetResourceDictionaryStreams(Assembly assembly)
        {
            var result = new Dictionary<CultureInfo, List<Stream>>();
            // Applied to lowercased file names such as "resources.de-at.xaml", group 1 captures
            // the culture name. The second alternative, "resources.xaml", matches with group 1
            // empty, which gives the invariant culture.
            var regex = new Regex(@"^resources\.(?:(.*)\.xaml|xaml)$");
            string fileName = null;
            foreach (var resource in assembly.GetManifestResourceNames())
            {
                // Only compiled resource containers are opened; each named entry inside one is
                // tested against the pattern.
                if (resource.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
                {
                    var resourceStream = assembly.GetManifestResourceStream(resource);
                    if (resourceStream == null)
                    {
                        continue;
                    }
                    var resourceReader = new ResourceReader(resourceStream);
                    var enumerator = resourceReader.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        try
                        {
                            // Names are lowercased before matching, so "Resources.DE-AT.xaml" and
                            // "resources.de-at.xaml" are treated alike; fileName is declared
                            // outside the loop so the catch can log it.
                            fileName = (enumerator.Key as string)?.ToLowerInvariant();
                            // Strips any folder part, so an entry at
                            // "languages/resources.de-at.xaml" is matched as
                            // "resources.de-at.xaml"; a null name gives null and is skipped.
                            var file = Path.GetFileName(fileName);
                            if (file == null)
                            {
                                continue;
                            }

                            var match = regex.Match(file);
                            if (!match.Success || match.Groups.Count <= 1)
                            {
                                continue;
                            }

                            // An unknown culture name throws CultureNotFoundException, an
                            // ArgumentException, which the catch below logs before moving to the
                            // next entry. Several files for one culture are collected into one
                            // list.
                            var cultureInfo = new CultureInfo(match.Groups[1].Value);
                            if (result.ContainsKey(cultureInfo))
                            {
                                result[cultureInfo].Add((Stream)enumerator.Value);
                            }
                            else
                            {
                                result.Add(cultureInfo, new List<Stream> { (Stream)enumerator.Value });
                            }
                        }
                        catch (ArgumentException e)
                        {
                            _logger.Error($"Exception trying to process language resource file '{fileName}'!\n{e}");
                        }
                    }
                    // The reader and container stream are disposed after the scan, while the
                    // collected entry streams stay in the result.
                    resourceReader.Dispose();
                    resourceStream.Dispose();
                }
            }
            return result;
        }

        private string GetTranslationByCulture(string key, CultureInfo culture)
        {
            // Stays empty when no dictionary along the parent chain holds the key.
            var translation = string.Empty;

            var resources = GetResourceDictionary(culture);
            // First climbs to the nearest culture that has any dictionary, stopping at the
            // invariant culture.
            while ((resources == null &&
                    !culture.Equals(CultureInfo.InvariantCulture)) &&
                    !culture.Equals(culture.Parent))
            {
                culture = culture.Parent;
                resources = GetResourceDictionary(culture);
            }

            // Then keeps climbing until a dictionary holds the key. Example: for "Title" under
            // de-AT, if de-AT has no dictionary and de lacks the key, the invariant dictionary is
            // checked last.
            while ((resources == null || !resources.Contains(key)) &&
                    (!culture.Equals(CultureInfo.InvariantCulture) && !culture.Equals(culture.Parent)))
            {
                culture = culture.Parent;
                resources = GetResourceDictionary(culture);
            }

            if (resources != null && resources.Contains(key))
            {
                translation = resources[key].ToString();
            }

            return translation;
        }

        private CultureInfo GetCulture(string culture)
        {
            try
            {
                // An empty name gives the invariant culture; a name the system does not know
                // throws, which is logged, and null is returned.
                return new CultureInfo(culture);
            }
            catch (Exception e)
            {
                _logger.Error("Exception creating CultureInfo for '" + culture + "'.", e);
                return null;
            }
        }

        private CultureInfo GetValidCulture(string culture)
        {
            if (string.IsNullOrEmpty(culture))
            {
                _logger.Error(nameof(culture) + " is null or empty. Default culture '" + _defaultCultureInfo + "' will be used!");
                return _defaultCultureInfo;
            }

            var cultureInfo = GetCulture(culture);
            if (cultureInfo == null)
            {
                _logger.Error($"CultureInfo for '{culture}' is null. Default culture '{_defaultCultureInfo}' will be used!");
                return _defaultCultureInfo;
            }

            // The match is exact: if only "de-AT" was indexed, a request for "de" or "fr-FR" falls
            // back to the default culture, not to a related one.
            if (!AvailableCultures.Contains(cultureInfo))
            {
                _logger.Error(string.Format("There is not translation resource for the selected culture '{0}'. Default culture '{1}' will be used!",
                    culture, _defaultCultureInfo));
                return _defaultCultureInfo;
            }
            return cultureInfo;
        }
    }
}
