namespace ZalreRia.SharedComponents.Localization
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// Serves the translations of a source assembly: its resources named
    /// &lt;assembly name&gt;.Translations (a Translations.resx, with satellite assemblies for the
    /// other languages). The texts of the current language are also put into a WPF resource
    /// dictionary under their keys, so views can refer to them as resources; switching the
    /// language (e.g. from a --lang argument) replaces them there.
    /// </summary>
    public class LocalizedResourceManager : ILocalizedResources, IDisposable
    {
        private ResourceManager _resourceManager;

        public LocalizedResourceManager()
        {
            CurrentCulture = CultureInfo.CurrentUICulture;
        }

        public event EventHandler<CultureChangedEventArgs> CultureChanged;

        public CultureInfo CurrentCulture { get; private set; }

        public void SetSourceAssembly(Assembly assembly)
        {
            _resourceManager = new ResourceManager(assembly.GetName().Name + ".Translations", assembly);
        }

        /// <summary>
        /// Puts the texts of the current language into <paramref name="resources"/>.
        /// </summary>
        public void InitializeResources(ResourceDictionary resources)
        {
            FillResources(resources, CurrentCulture);
        }

        /// <summary>
        /// Makes <paramref name="culture"/> the current language of the application and puts its
        /// texts into <paramref name="resources"/>.
        /// </summary>
        public void ApplyResources(CultureInfo culture, ResourceDictionary resources)
        {
            CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            FillResources(resources, culture);

            CultureChanged?.Invoke(this, new CultureChangedEventArgs(culture));
        }

        public string GetTranslation(string key)
        {
            return GetTranslation(key, CurrentCulture);
        }

        public string GetTranslation(string key, CultureInfo culture)
        {
            return _resourceManager == null ? null : _resourceManager.GetString(key, culture);
        }

        public void Dispose()
        {
            _resourceManager?.ReleaseAllResources();
        }

        private void FillResources(ResourceDictionary resources, CultureInfo culture)
        {
            if (_resourceManager == null || resources == null)
            {
                return;
            }

            // The keys are those of the neutral texts; each is looked up in the language, which
            // falls back to the neutral text where the language has none.
            var neutral = _resourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false);
            if (neutral == null)
            {
                return;
            }

            foreach (DictionaryEntry entry in neutral)
            {
                var key = (string)entry.Key;
                var text = _resourceManager.GetString(key, culture);
                if (text != null)
                {
                    resources[key] = text;
                }
            }
        }
    }
}
