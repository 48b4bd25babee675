/*
 * Gives access to a store package's local settings and relays that package's data-changed
 * notification. The constructor and every read of LocalSettingsValues each open the package's
 * application data through ApplicationDataManager. Failures are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Logging;
using Windows.Management.Core;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class ExperienceAppData : IExperienceAppData
    {
        private const string ExperiencePackageFamilyName = "TobiiAB.TobiiEyeTrackingPortal_j9ea20k37yd2w";

        public event ExperienceAppDataChanged DataChanged;

        /// <summary>
        /// Forwards the store app's own data-changed notification; without the app installed
        /// DataChanged is never raised.
        /// </summary>
        public ExperienceAppData()
        {
            try
            {
                // The lambda re-raises the event with this as sender, so subscribers see
                // ExperienceAppData rather than the WinRT container.
                ApplicationDataManager.CreateForPackageFamily(ExperiencePackageFamilyName).DataChanged +=
                    (sender, args) => DataChanged?.Invoke(this, args);
            }
            catch (Exception exception)
            {
                // Logged at info level only. The object stays usable, and LocalSettingsValues is
                // attempted again on each read.
                this.LogInfo("No data-changed notifications from TobiiEyeTrackingPortal: " + exception.Message);
            }
        }

        /// <summary>
        /// Fetched fresh on every access, so values changed by the package show up without caching.
        /// The result may be null.
        /// </summary>
        public IDictionary<string, object> LocalSettingsValues
        {
            get { return GetLocalSettings(); }
        }

        private IDictionary<string, object> GetLocalSettings()
        {
            try
            {
                var applicationDataContainer = ApplicationDataManager.CreateForPackageFamily(ExperiencePackageFamilyName);
                return applicationDataContainer.LocalSettings.Values;

            }
            catch (System.IO.FileNotFoundException e)
            {
                // A missing package surfaces as FileNotFoundException and maps to null, as does
                // any other failure below.
                this.LogError("Unable to find installed app TobiiEyeTrackingPortal, this should not happen!", e);
                return null;
            }
            catch (Exception exception)
            {
                this.LogError("Unspecified error when trying to find package for TobiiEyeTrackingPortal", exception);
                return null;
            }
        }
    }
}
