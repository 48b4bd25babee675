/*
 * A ResourceDictionary that merges the skin dictionaries from the branding plug-in into itself
 * when it is constructed. The dictionaries are loaded once per process through a static Lazy, so
 * every instance merges the same dictionary objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Tobii.EyeX.Branding.Framework
{
    public class DynamicBrandingResourceDictionary : ResourceDictionary
    {
        public static bool Enabled { get; set; } = true;

        /// <summary>
        /// Read only on the first load. It must be set before the first enabled instance is
        /// created.
        /// </summary>
        public static string PreferredBrandingLocation { get; set; }

        public DynamicBrandingResourceDictionary()
        {
            Initialize();
        }

        private static IReadOnlyList<ResourceDictionary> LoadResourceDictionaries()
        {
            var brandingManager = new BrandingManager(PreferredBrandingLocation);
            return brandingManager.BrandingUi?.GetSkinResourceDictionaries()?.ToList();
        }

        private static readonly System.Lazy<IReadOnlyList<ResourceDictionary>> BrandingDictionariesLazy = 
            new System.Lazy<IReadOnlyList<ResourceDictionary>>(LoadResourceDictionaries);

        private void Initialize()
        {
            if (!Enabled) return;

            var skinDictionaries = BrandingDictionariesLazy.Value;
            // A null result means no branding UI was found, and the dictionary then stays empty.
            if (skinDictionaries == null) return;

            foreach (var skinDict in skinDictionaries)
            {
                MergedDictionaries.Add(skinDict);
            }
        }
    }
}
