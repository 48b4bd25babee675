using System.Collections.Generic;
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
        /// The key list is taken once per instance, so keys added to the settings later are
        /// missing. Values are read through the delegates on each access.
        /// </summary>
        private static IEnumerable<IProperty> CreateProperties()
        {
            var appSettings = ConfigurationManager.AppSettings;
            return appSettings.AllKeys.Select(key =>
                new DelegateProperty(key, () => appSettings[key], value => appSettings[key] = value.ToString()));
        }
    }
}
