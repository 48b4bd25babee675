/*
 * Records the experience app's install date at startup, but only when the helper returns a
 * non-empty value. OnStartup is async void, so callers cannot await it, and the record is written
 * only after the lookup completes.
 */
using System;
using Castle.Core.Internal;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Statistics.Modules
{
    public class StoreAppInfoStatisticsModule : StatisticsModuleBase
    {
        private readonly IWindowsStoreAppHelper _windowsStoreAppHelper;

        public StoreAppInfoStatisticsModule(IWindowsStoreAppHelper windowsStoreAppHelper)
        {
            _windowsStoreAppHelper = windowsStoreAppHelper;
        }

        public async override void OnStartup()
        {
            var appExperienceInstallDate = await _windowsStoreAppHelper.RetrieveExperienceAppInstallDate();
            if (!appExperienceInstallDate.IsNullOrEmpty())
            {
                Record(StatisticsKeys.ExperienceAppInstallDate, appExperienceInstallDate);
            }
        }
    }
}
