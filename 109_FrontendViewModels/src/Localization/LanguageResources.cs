using System.Globalization;
using System.Resources;

namespace Tobii.Bundle.Frontend.UI.Common.Localization
{
    /// <summary>
    /// The front-end's texts, read from LanguageResources.resx (and its culture satellites) in the
    /// UI culture unless Culture is set.
    /// </summary>
    public static class LanguageResources
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(LanguageResources));

        public static CultureInfo Culture { get; set; }

        public static string StartingOob_Button_Close => GetString(nameof(StartingOob_Button_Close));

        public static string GetString(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }
    }
}
