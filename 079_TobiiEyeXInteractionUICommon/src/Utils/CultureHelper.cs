/*
 * Chooses text flow direction for a culture name, but only for cultures that have a matching
 * folder under the application base directory. Other cultures default to left-to-right. It also
 * reports whether the effective UI culture is right-to-left.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace Tobii.EyeX.Interaction.UI.Common.Utils
{
    public class CultureHelper : ICultureHelper
    {
        /// <summary>
        /// Lazily filled cache of culture names with a folder. If no folders exist, the list stays
        /// empty and the scan repeats on every call.
        /// </summary>
        private List<string> _availableCultures = new List<string>();

        public CultureHelper()
        { }

        public FlowDirection GetTextFlowDirectionForCulture(string cultureName)
        {
            // No cultures where Cached
            if (!_availableCultures.Any())
            {
                // Gets all local cultures
                _availableCultures = CultureInfo.GetCultures(CultureTypes.AllCultures)
                    .Where(c => !string.IsNullOrWhiteSpace(c.Name) && Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, c.Name)))
                    .Select(c => c.Name)
                    .ToList();
            }

            // Matches when cultureName starts with any cached name, so "ar-SA" matches a folder
            // named "ar".
            if (!_availableCultures.Any(cultureName.StartsWith)) // ar & he-IL are RTL.
                return FlowDirection.LeftToRight;
            // "ar-EG" gives RightToLeft, but "he" gives LeftToRight because only the exact "he-IL"
            // is treated as Hebrew.
            return cultureName.StartsWith("ar") || cultureName == "he-IL" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        public bool IsOslanguageRightToLeft()
        {
            // The process-wide default UI culture is used when set; otherwise the installed OS UI
            // culture is used.
            return (CultureInfo.DefaultThreadCurrentUICulture ?? CultureInfo.InstalledUICulture).TextInfo.IsRightToLeft;
        }
    }
}
