/*
 * Loads the shared theme into the application's resources once, and nests any branding skin
 * dictionaries inside it.
 */
using System;
using System.Windows;
using Tobii.Configuration.Common.ResourceHandling;
using Tobii.EyeX.Branding;
using Tobii.EyeX.Branding.Framework;

namespace Tobii.Configuration
{
    public class ResourceDictionaryMgr : IResourceDictionaryMgr
    {
        public void ResolveStyles()
        {
            // Work happens only when nothing is merged yet, so repeated calls add nothing, and if
            // another dictionary was merged first nothing is loaded.
            if (Application.Current.Resources.MergedDictionaries.Count == 0)
            {
                ResourceDictionary sharedRd = new ResourceDictionary();
                sharedRd.Source = new Uri("Tobii.Configuration.Common;component/Themes/Generic.xaml", UriKind.Relative);
                Application.Current.Resources.MergedDictionaries.Add(sharedRd);

                IBrandingUi brandingUi = new BrandingManager().BrandingUi;
                if (brandingUi != null)
                {
                    foreach (ResourceDictionary resourceDictionary in brandingUi.GetSkinResourceDictionaries())
                    {
                        // Index 0 is the shared dictionary just added, and because later merged
                        // dictionaries win WPF lookups, skin resources override shared theme keys
                        // with the same name.
                        Application.Current.Resources.MergedDictionaries[0].MergedDictionaries.Add(resourceDictionary);
                    }
                }
            }

        }
    }
}
