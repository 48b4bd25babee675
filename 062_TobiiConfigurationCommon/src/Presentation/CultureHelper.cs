/*
 * Picks a text flow direction for a culture name, counting only cultures that have a matching
 * resource folder beside the application.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace Tobii.Configuration.Common.Presentation
{
    public class CultureHelper : ICultureHelper
    {
        private List<string> _availableCultures = new List<string>();
        public FlowDirection GetTextFlowDirectionForCulture(string cultureName)
        {
            // Culture names with a folder of that name under the app base directory are gathered
            // once and cached. If none exist, the list stays empty and is scanned again on the
            // next call.
            if(!_availableCultures.Any())
            {
                IEnumerable<string> cultures = CultureInfo.GetCultures(CultureTypes.AllCultures)
                                                   .Where(c => !string.IsNullOrWhiteSpace(c.Name) && Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, c.Name)))
                                                   .Select(c => c.Name);

                _availableCultures = cultures.ToList();
            }

            // A name counts when it starts with any cached name: with an ar folder present, ar-SA
            // is kept and gives RightToLeft, while an unmatched name gives LeftToRight.
            var culture = _availableCultures.Any(cultureName.StartsWith) ? cultureName : null;
            
            if (culture is null)
            {
                return FlowDirection.LeftToRight;
            }
            
            // Any name starting with ar counts, but for Hebrew only exactly he-IL does.
            if (culture.StartsWith("ar", StringComparison.Ordinal) || culture == "he-IL")
            {
                return FlowDirection.RightToLeft;
            }

            return FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Reads the process-wide default UI culture, else the installed one; not the thread's culture.
        /// </summary>
        public bool IsOSLanguageRightToLeft => (CultureInfo.DefaultThreadCurrentUICulture ?? CultureInfo.InstalledUICulture).TextInfo.IsRightToLeft;
    }
}
