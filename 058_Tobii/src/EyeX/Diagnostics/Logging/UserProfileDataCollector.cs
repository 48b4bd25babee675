/*
 * Writes the calibration data of user profiles to disk, one numbered file each, when the
 * calibration timestamp is later than a given start time. Harvest walks the profiles from the
 * configuration provider and fetches each calibration for the stored URI. Log writes through the
 * reporter set on each Harvest call.
 */
using System;
using System.Globalization;
using System.IO;
using Tobii.EyeX.Config;

namespace Tobii.EyeX.Diagnostics.Logging
{
    public class UserProfileDataCollector : IDataCollector
    {
        private readonly IConfigurationProvider _configurationProvider;
        private readonly Uri _uri;
        private readonly DateTime _startTime;
        private DataCollectorReporter _logger;

        public string Category { get; private set; }

        public UserProfileDataCollector(string category, IConfigurationProvider configurationProvider, Uri uri, DateTime startTime)
        {
            Category = category;
            _configurationProvider = configurationProvider;
            _uri = uri;
            _startTime = startTime;
        }

        public void Harvest(string outputFolder)
        {
            Harvest(outputFolder, null);
        }

        public void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            var runTime = DateTime.Now;
            // Only successful writes increase this, so the files run userprofile1.txt,
            // userprofile2.txt and so on, with no gap after a failed write.
            int counter = 1;

            // Kept in a field so Log can reach it; null turns logging off.
            _logger = logger;
            Log("Begin extracting profile data");

            foreach (var userId in _configurationProvider.GetUserProfiles())
            {
                var cal = _configurationProvider.GetCalibration(_uri, userId);
                // RoundtripKind keeps the UTC or local kind stated in the timestamp. A profile
                // matches only when it was calibrated after the start time and the start time is
                // before this run.
                if (cal != null &&
                    DateTime.Parse(cal.Timestamp, null, DateTimeStyles.RoundtripKind) > _startTime &&
                    _startTime < runTime)
                {

                    Log(string.Format(CultureInfo.InvariantCulture, "Profile {0} matches selection criteria, dump it to disk", userId));
                    try
                    {
                        File.WriteAllBytes(Path.Combine(outputFolder, string.Format(CultureInfo.InvariantCulture, "userprofile{0}.txt", counter)), cal.Data);
                        counter++;
                    }
                    catch (Exception ex)
                    {
                        // A failed write is logged, and the loop moves on to the next profile.
                        Log(ex.Message);
                    }
                }
                Log("Done extracting profile data");
            }
        }

        private void Log(string text)
        {
            _logger?.Log(text);
        }
    }
}
