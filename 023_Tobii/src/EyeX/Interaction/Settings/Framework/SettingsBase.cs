/*
 * Base for settings classes whose properties read and write their string values through a shared
 * SettingsRoot.
 */
using System.Runtime.CompilerServices;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public abstract class SettingsBase
    {
        protected readonly SettingsRoot Root;

        protected SettingsBase(SettingsRoot root)
        {
            Root = root;
        }

        /// <summary>
        /// Because of [CallerMemberName], a property getter that calls GetPropertyValue() passes
        /// its own name, for example "Enabled". The root then resolves that name together with the
        /// runtime type.
        /// </summary>
        protected virtual string GetPropertyValue([CallerMemberName] string propertyName = null)
        {
            // SettingsRoot passes null here and overrides both methods, so this check is reached
            // only by other subclasses.
            if (Root == null)
            {
                throw new System.InvalidOperationException("Cannot get value when 'root' is initialized as 'null' in constructor.");
            }
            return Root.GetSettingValue(GetType(), propertyName);
        }

        protected virtual void SetPropertyValue(string value, [CallerMemberName] string propertyName = null)
        {
            if (Root == null)
            {
                throw new System.InvalidOperationException("Cannot set value when 'root' is initialized as 'null' in constructor.");
            }
            Root.SetSettingValue(GetType(), propertyName, value);
        }
    }
}
