/*
 * Finds keyboard layout files and turns each file name into a display name. GetAllKeyboardLayouts
 * lists the .kbd files in the KeyboardLayouts folder under a given install path.
 * GetKeyboardLayoutFriendlyName first checks that a file exists and parses as XML. It then treats
 * the file name as a culture name and builds a capitalized native language name, applying a few
 * hard-coded overrides and a line break before each parenthesis. A missing folder, a missing or
 * unparsable file or an unknown culture is logged and yields an empty list, an empty name or the
 * raw file name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using ZalreRia.SharedComponents.Logging;

namespace ZalreRia.WindowsControl.Settings.Utilities
{
    public static class KeyboardLayoutManager
    {
        private const string KeyboardLanguagesFolderName = "KeyboardLayouts";
        private const string KeyboardLanguagesFileExtension = "kbd";

        public static IEnumerable<string> GetAllKeyboardLayouts(string windowsControlPath)
        {
            var layoutDirectoryPath = Path.Combine(windowsControlPath, KeyboardLanguagesFolderName);
            var filter = string.Format(CultureInfo.InvariantCulture, "*.{0}", KeyboardLanguagesFileExtension);
            if (!Directory.Exists(layoutDirectoryPath))
            {
                Log.WarnFormat("Could not get keyboard layouts. Expected layout directory '{0}' was not found.", layoutDirectoryPath);
                // A missing folder gives an empty list rather than an exception, so callers can
                // enumerate the result without checking first.
                return new List<string>();
            }

            // Full paths are returned, and the enumeration is lazy, so the folder is read only
            // when the caller iterates.
            return Directory.EnumerateFiles(layoutDirectoryPath, filter);
        }

        public static string GetKeyboardLayoutFriendlyName(string filePath)
        {
            if (File.Exists(filePath) && ValidateXmlFile(filePath))
            {
                // The name comes from the file name alone, so "fr_FR.kbd" yields "fr_FR"; the XML
                // content is only checked for well-formedness.
                return GetFriendlyName(Path.GetFileNameWithoutExtension(filePath));
            }

            Log.WarnFormat("Could not get keyboard layout from file '{0}'. The file does not exist or is not valid.", filePath);
            return string.Empty;
        }

        private static bool ValidateXmlFile(string path)
        {
            try
            {
                // With XmlResolver set to null, external references such as DTDs are not fetched
                // while parsing.
                var d = new XmlDocument { XmlResolver = null };
                // Only XmlException is caught below; other failures from Load, such as IO errors,
                // propagate to the caller.
                d.Load(path);
            }
            catch (XmlException e)
            {
                Log.ErrorFormat(e, "Error validating keyboard layout file '{0}'.", path);
                return false;
            }

            return true;
        }

        private static string GetFriendlyName(string language)
        {
            try
            {
                // Trace: "fr_FR" becomes "fr-FR", whose native name "français (France)" is
                // capitalized to "Français (France)" and finally split by the step below into
                // "Français " and "(France)" on two lines.
                var cultureName = language.Replace('_', '-');
                var nativeName = CultureInfo.CreateSpecificCulture(cultureName).NativeName;
                var name = char.ToUpper(nativeName[0], CultureInfo.InvariantCulture) + nativeName.Substring(1);
                                
                // Fixes alfabetización in es_AR culture and ES_ES culture.
                if (name.Contains(" alfabetización"))
                {
                    name = name.Replace(" alfabetización", string.Empty);
                }

                // Fix for es_LA. 
                if (language.Equals("es_LA"))
                {
                    name = "Español (Latin America)";
                }

                // Fixes for zh-CN, zh-TW, zh-HK languages.
                if (cultureName.Equals("zh-CN"))
                {
                    name = "简体中文(拼音输入法)";
                }

                if (cultureName.Equals("zh-TW"))
                {
                    name = "繁體中文(注音輸入法)";
                }

                if (cultureName.Equals("zh-HK"))
                {
                    name = "繁體中文(倉頡輸入法)";
                }

                // Runs after the overrides, so their names are split too, and every "(" gets a
                // line break in front. A name starting with "(" stays on one line because the
                // index must be above 0.
                if (name.IndexOf('(') > 0)
                {
                    string newLineBraceString = string.Format(CultureInfo.InvariantCulture, "{0}(", System.Environment.NewLine);
                    return name.Replace("(", newLineBraceString);
                }
                        
                return name;
            }
            catch (CultureNotFoundException)
            {
                Log.Warn(string.Format(CultureInfo.InvariantCulture, "Could not find culture of '{0}' language", language));
                // An unknown culture falls back to the file name as it stands, underscore
                // included.
                return language;
            }
        }
    }
}
