/*
 * Keeps, for each tutorial, the set of profiles that have watched it, stored as one comma-joined
 * string under a key derived from the Tutorials group key. Add and remove read the current list,
 * change it in memory and write the whole string back, and skip the write when nothing would
 * change.
 */
namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    using System;
    using System.Collections.Generic;

    public class TutorialsSettings
    {
        private readonly UserSettings _userSettings;

        public TutorialsSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        public HashSet<string> GetWatchedListFor(string tutorial)
        {
            // Reads the raw provider value, bypassing the UserSettings cache and [Setting]
            // defaults, so an unset key gives null or empty and therefore an empty set.
            var setting = _userSettings.GetSetting(GetWatchedListKeyFor(tutorial));

            if (string.IsNullOrEmpty(setting))
            {
                return new HashSet<string>();
            }

            // Empty pieces are dropped and duplicates collapse, so "a,,b,a" gives {a, b}.
            return new HashSet<string>(setting.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
        }

        private string GetWatchedListKeyFor(string tutorial)
        {
            // For tutorial "Intro" the key is the Tutorials group key followed by
            // ".Watched.Intro".
            return Framework.SettingsUtils.BuildSettingKeyFromExpression<TutorialsSettings>(x => x.Tutorials) + ".Watched." + tutorial;
        }

        public void AddToWatchedList(string profile, string tutorial)
        {
            var watchedListKey = GetWatchedListKeyFor(tutorial);
            var watchedList = GetWatchedListFor(tutorial);

            if (watchedList.Contains(profile))
            {
                return;
            }

            watchedList.Add(profile);

            // HashSet order is unspecified, so the rejoined string may list profiles in a
            // different order than before.
            string newWatchedList = String.Join(",", watchedList);
            _userSettings.SetSetting(watchedListKey, newWatchedList);
        }

        public void RemoveFromWatchedList(string profile, string tutorial)
        {
            var watchedList = GetWatchedListFor(tutorial);
            var watchedListKey = GetWatchedListKeyFor(tutorial);

            if (!watchedList.Contains(profile))
            {
                return;
            }

            watchedList.Remove(profile);

            string newWatchedList = String.Join(",", watchedList);
            _userSettings.SetSetting(watchedListKey, newWatchedList);
        }
    }
}
