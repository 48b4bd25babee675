using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;

namespace Tobii.EyeX.Common.PropertyBag
{
    public class AppSettingsPropertyBag : PropertyBagBase, IAppSettingsPropertyBag
    {
        /// <summary>
        /// Shared is built once, when the type is first used.
        /// </summary>
        static AppSettingsPropertyBag()
        {
            Shared = new AppSettingsPropertyBag();
        }

        public AppSettingsPropertyBag()
            : base(CreateProperties())
        {
        }

        public static AppSettingsPropertyBag Shared { get; private set; }

        /// <summary>
        /// The settings are copied once per instance, so keys added to the settings later are
        /// missing, and a value set through this bag stays in this bag.
        /// </summary>
        private static IEnumerable<IProperty> CreateProperties()
        {
            var appSettings = new NameValueCollection(ConfigurationManager.AppSettings);
            return appSettings.AllKeys.Select(key =>
                new DelegateProperty(key, () => appSettings[key], value => appSettings[key] = value?.ToString()));
        }
    }
}
