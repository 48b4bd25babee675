/*
 * Immutable record of one setting: the declaring type and property name it was looked up by, its
 * full key, and its SettingAttribute.
 */
using System;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    internal class SettingInfo
    {
        public SettingInfo(Type containingType, string propertyName, string key, SettingAttribute attribute)
        {
            ContainingType = containingType;
            PropertyName = propertyName;
            Key = key;
            Attribute = attribute;
        }

        public Type ContainingType { get; private set; }

        public string PropertyName { get; private set; }

        public string Key { get; private set; }

        public SettingAttribute Attribute { get; private set; }
    }
}
