using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Structure
{
    /// <summary>
    ///     Maps the structure of the settings classes for enabling knowledge of the hierarchical
    ///     structure. This is useful for generating key hierarchies and also for having known parents
    ///     to settings.
    /// </summary>
    public class SettingsStructure
    {
        /// <summary>
        ///     A cache for getting info about settings.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<Type, string>, SettingInfo> _settingInfoCache = new ConcurrentDictionary<Tuple<Type, string>, SettingInfo>();

        /// <summary>
        ///     A list of all settings nodes.
        /// </summary>
        private readonly Dictionary<Type, SettingsNode> _settingsNodes = new Dictionary<Type, SettingsNode>();

        /// <summary>
        /// Discovery runs once, at construction. Each settings type may occur only once in the
        /// tree, because nodes are keyed by type and a second occurrence throws
        /// NotSupportedException.
        /// </summary>
        public SettingsStructure(object settingsRoot)
        {
            DiscoverSettingsNodes(settingsRoot, null, null, new HashSet<Type>());
        }

        /// <summary>
        ///     Gets all settings nodes that are modules or submodules.
        /// </summary>
        public IEnumerable<ModuleNode> ModulesAndSubmodules
        {
            get { return _settingsNodes.Values.OfType<ModuleNode>(); }
        }

        /// <summary>
        ///     Gets all settings nodes that are features.
        /// </summary>
        public IEnumerable<FeatureNode> Features
        {
            get { return _settingsNodes.Values.OfType<FeatureNode>(); }
        }

        /// <summary>
        ///     Returns a list of all settings.
        /// </summary>
        public IReadOnlyDictionary<Type, SettingsNode> Settings
        {
            get { return _settingsNodes; }
        }

        /// <summary>
        ///     Gets all the discovered info for a setting.
        /// </summary>
        internal SettingInfo GetSettingInfo(Type containingType, string propertyName)
        {
            var key = Tuple.Create(containingType, propertyName);
            SettingInfo info;
            // The cache lookup is not atomic with the insert. Two threads may both build an info,
            // but GetOrAdd keeps and returns the existing one, so callers see one consistent object per
            // key.
            if (_settingInfoCache.TryGetValue(key, out info))
            {
                return info;
            }

            // Throws KeyNotFoundException if the containing type was not discovered in the tree,
            // for example when its property on the parent was null during discovery.
            var settingKey = GetSettingKey(containingType, propertyName);
            var attribute = GetSettingAttribute(containingType, propertyName);

            info = new SettingInfo(containingType, propertyName, settingKey, attribute);
            info = _settingInfoCache.GetOrAdd(key, info);
            return info;
        }

        /// <summary>
        ///     Discovers all subnodes recursively.
        /// </summary>
        private void DiscoverSettingsNodes(object currentSettings, string name, SettingsNode parent, HashSet<Type> analyzedTypes)
        {
            // The type is recorded before the SettingsBase check, so non-settings values also
            // count as analyzed and may not repeat either.
            if (analyzedTypes.Contains(currentSettings.GetType()))
            {
                throw new NotSupportedException("Settings node is contained in several places");
            }

            var currentType = currentSettings.GetType();
            analyzedTypes.Add(currentType);
            if (!(currentSettings is SettingsBase))
            {
                return;
            }

            var node = CreateNode(currentSettings, name, parent, currentType);

            // Features are leaves: their properties are settings values, not nested settings
            // objects.
            if (node is FeatureNode)
            {
                return;
            }

            foreach (var subSetting in currentType.GetProperties())
            {
                // IsSubclassOf excludes SettingsBase itself, so a property declared as exactly
                // SettingsBase is never descended into. Null-valued sub-settings are skipped and
                // get no node.
                if (subSetting.PropertyType.IsSubclassOf(typeof(SettingsBase)))
                {
                    var subSettingValue = subSetting.GetValue(currentSettings);
                    if (subSettingValue != null)
                    {
                        DiscoverSettingsNodes(subSettingValue, subSetting.Name, node, analyzedTypes);
                    }
                }
            }
        }

        /// <summary>
        ///     Creates a node for the current settings type.
        /// </summary>
        private SettingsNode CreateNode(object currentSettings, string name, SettingsNode parent, Type currentType)
        {
            SettingsNode node;

            if (currentSettings is IFeatureSettings)
            {
                node = new FeatureNode((IFeatureSettings) currentSettings, name, parent);
            }
            else if (currentSettings is IModuleSettings)
            {
                node = new ModuleNode((IModuleSettings) currentSettings, name, parent);
            }
            else
            {
                node = new SettingsNode(currentType, name, parent);
            }

            // Dictionary.Add throws on a duplicate type. The analyzedTypes check normally prevents
            // that.
            _settingsNodes.Add(node.Type, node);
            return node;
        }

        /// <summary>
        ///     Generates a setting key based on the hierarchy of the settings structure.
        ///     For example if GetSettingKey is called with typeof(RecordingModuleSettings), "name", then
        ///     "GX.Modules.Recording.name" will be returned.
        /// </summary>
        /// <param name="containingType">The type of the class that contains the key.</param>
        /// <param name="propertyName">The name of the key.</param>
        /// <returns>A key</returns>
        private string GetSettingKey(Type containingType, string propertyName)
        {
            return GetSettingsTypeKey(containingType) + "." + propertyName;
        }

        /// <summary>
        ///     Gets the key for a settings type.
        ///     If the type is not a root type, it will call itself recursively.
        /// </summary>
        /// <returns>The key for the type</returns>
        private string GetSettingsTypeKey(Type settingsType)
        {
            // The recursion stops at the ISettingsRoot type. For example, if a node named
            // Recording has a parent named Modules directly under the root, property name resolves
            // to "GX.Modules.Recording.name".
            if (typeof(ISettingsRoot).IsAssignableFrom(settingsType))
            {
                return "GX";
            }

            var settingsNode = Settings[settingsType];

            return GetSettingsTypeKey(settingsNode.Parent.Type) + "." + settingsNode.Name;
        }

        /// <summary>
        ///     Gets an instance of a <see cref="SettingAttribute" /> for the provided type and property name.
        /// </summary>
        /// <param name="containingType">The type where the setting is contained</param>
        /// <param name="propertyName">The name of the property in the type.</param>
        /// <returns>The attribute</returns>
        private SettingAttribute GetSettingAttribute(Type containingType, string propertyName)
        {
            // GetProperty returns null for an unknown property name, which makes this line throw
            // NullReferenceException before the attribute check is reached.
            var attribute = containingType.GetProperty(propertyName).GetCustomAttribute<SettingAttribute>();
            if (attribute == null)
            {
                throw new InvalidOperationException($"Attempted to read setting {propertyName} of class {containingType} which doesn't have SettingAttribute.");
            }
            return attribute;
        }
    }
}
