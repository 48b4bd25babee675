/*
 * Culture helpers for the UI. One picks a text flow direction for cultures that have a
 * localization folder beside the application. Another reports whether the default UI culture is
 * right-to-left. A third sets the culture of the current thread and the process defaults. The last
 * sets the application font resource for Chinese cultures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace Tobii.EyeX.Branding.Utils
{
    public class CultureHelper : ICultureHelper
    {
        private List<string> _availableCultures = new List<string>();

        public CultureHelper()
        {
        }
        public FlowDirection GetTextFlowDirectionForCulture(string cultureName)
        {
            ///Check the availability only once
            if (!_availableCultures.Any())
            {
                // A culture counts as available when a folder with its name exists in the
                // application base directory. If none exist, the list stays empty and the scan
                // runs again on the next call.
                _availableCultures = CultureInfo.GetCultures(CultureTypes.AllCultures)
                    .Where(c => !string.IsNullOrWhiteSpace(c.Name) && Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, c.Name)))
                    .Select(c => c.Name).ToList();
            }

            // This matches on prefix. Example: with an "ar" folder present, "ar-SA" matches and
            // returns RightToLeft, while an unmatched name returns LeftToRight.
            if (_availableCultures.Any(cultureName.StartsWith))
            {
                //Arabic and Hebrew (he-IL) are right-to-left
                if (cultureName.StartsWith("ar") || cultureName == "he-IL")
                {
                    return FlowDirection.RightToLeft;
                }

                //Defaults
                return FlowDirection.LeftToRight;
            }

            return FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Reads DefaultThreadCurrentUICulture, so it depends on that default having been set, as
        /// SetupApplicationLanguage does.
        /// </summary>
        public bool IsOslanguageRightToLeft()
        {
            return CultureInfo.DefaultThreadCurrentUICulture.TextInfo.IsRightToLeft;
        }

        /// <summary>
        /// Example: "de-DE" sets the current UI culture, and both process-wide defaults then take
        /// it so new threads match. An unknown code throws CultureNotFoundException from the
        /// CultureInfo constructor.
        /// </summary>
        public static CultureInfo SetupApplicationLanguage(string customLanguageCode = null)
        {
            if (!string.IsNullOrWhiteSpace(customLanguageCode))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(customLanguageCode);
            }

            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentUICulture;
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;

            return Thread.CurrentThread.CurrentUICulture;
        }

        public static string AdjustFontForCertainLocalizations()
        {
            string fontFamily = null;
            var currentCulture = Thread.CurrentThread.CurrentUICulture.Name;
            var traditional = new HashSet<string>
            {
                "zh-Hant",
                "zh-HK",
                "zh-MO",
                "zh-TW",
            };
            var simplified = new HashSet<string>
            {
                "zh-Hans",
                "zh",
                "zh-CN",
                "zh-SG",
            };
            // The traditional set is checked first, so "zh-TW" gets Microsoft JhengHei UI.
            // "zh-CN", or any other name beginning with "zh", gets NSimSun.
            if (traditional.Contains(currentCulture))
            {
                fontFamily = "Microsoft JhengHei UI";
            }
            else if (simplified.Contains(currentCulture)
                || currentCulture.StartsWith("zh"))
            {
                fontFamily = "NSimSun";
            }
            if (fontFamily != null)
            {
                // Writes to Application.Current, so an application must be running. When no font
                // is chosen, the resource is left as it was and null is returned.
                Application.Current.Resources["TobiiFontFamily"] = new FontFamily(fontFamily);
            }
            return fontFamily;
        }
    }
}
