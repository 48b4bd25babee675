using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using Tobii.Cx.Popup.Common.Logging;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Puts the translated strings of a culture over an application's resources: the dictionary
    /// "Localization/&lt;culture&gt;.xaml" of the source assembly, for the culture and each of its
    /// parent cultures that has one, the most specific last.
    /// </summary>
    public class LocalizedResourceManager
    {
        private Assembly _assembly;

        public void SetSourceAssembly(Assembly assembly)
        {
            _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
        }

        public void ApplyResources(CultureInfo culture, ResourceDictionary resources)
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            var insertAt = resources.MergedDictionaries.Count;
            for (var current = culture; !Equals(current, CultureInfo.InvariantCulture); current = current.Parent)
            {
                var localized = Load(current);
                if (localized != null)
                {
                    resources.MergedDictionaries.Insert(insertAt, localized);
                }
            }
        }

        private ResourceDictionary Load(CultureInfo culture)
        {
            var uri = new Uri(string.Format("pack://application:,,,/{0};component/Localization/{1}.xaml", _assembly.GetName().Name, culture.Name), UriKind.Absolute);
            try
            {
                return (ResourceDictionary)System.Windows.Application.LoadComponent(uri);
            }
            catch (System.IO.IOException)
            {
                // The assembly has no translation for this culture.
                return null;
            }
            catch (Exception e)
            {
                Log.Warn("Could not load the resources for " + culture.Name, e);
                return null;
            }
        }
    }
}
