namespace Tobii.GazeSelection.Common.Settings
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using ZalreRia.SharedComponents.Logging;

    /// <summary>
    /// Keeps the settings in a file of the user's (one Setting element a setting, its value in the
    /// invariant culture).
    /// </summary>
    public static class SettingsStorageHandler
    {
        private static readonly Setting[] AllSettings = typeof(GazeSelectionSettings)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(field => field.GetValue(null))
            .OfType<Setting>()
            .ToArray();

        /// <summary>
        /// The settings file; by default in the user's application data.
        /// </summary>
        public static string SettingsFilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tobii", "GazeSelection", "Settings.xml");

        /// <summary>
        /// Stores the values the file holds, then writes the file back with every setting, so that
        /// settings missing from it are added with their current values.
        /// </summary>
        public static void SynchronizeSettingsFileWithSettingsStore(ISettingsStore settingsStore)
        {
            if (File.Exists(SettingsFilePath))
            {
                try
                {
                    var values = XDocument.Load(SettingsFilePath).Root.Elements("Setting")
                        .ToDictionary(element => (string)element.Attribute("Name"), element => (string)element.Attribute("Value"));
                    foreach (var setting in AllSettings.Where(setting => values.ContainsKey(setting.Name)))
                    {
                        settingsStore.StoreValue(setting, FromText(setting.ValueType, values[setting.Name]));
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("The settings file " + SettingsFilePath + " could not be read; its settings are written anew.", e);
                }
            }

            WriteSettingsToFile(settingsStore);
        }

        public static void WriteSettingsToFile(ISettingsStore settingsStore)
        {
            var document = new XDocument(new XElement("Settings", AllSettings.Select(setting => new XElement(
                "Setting",
                new XAttribute("Name", setting.Name),
                new XAttribute("Value", ToText(settingsStore.GetValueOrDefault(setting)))))));
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
                document.Save(SettingsFilePath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Log.Error("Could not write the settings file " + SettingsFilePath + ".", e);
            }
        }

        /// <summary>
        /// Enumerations by member name, other values by their invariant converter.
        /// </summary>
        private static string ToText(object value)
        {
            return value is Enum ? value.ToString() : TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value) ?? string.Empty;
        }

        private static object FromText(Type valueType, string text)
        {
            return valueType.IsEnum ? Enum.Parse(valueType, text) : TypeDescriptor.GetConverter(valueType).ConvertFromInvariantString(text);
        }
    }
}
