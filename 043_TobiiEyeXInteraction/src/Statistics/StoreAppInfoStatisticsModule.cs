/*
 * Records the experience app install date once at startup, after the helper's asynchronous lookup
 * completes.
 */
using Castle.Core.Internal;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Statistics;

public class StoreAppInfoStatisticsModule : StatisticsModuleBase
{
    private readonly IWindowsStoreAppHelper _windowsStoreAppHelper;

    public StoreAppInfoStatisticsModule(IWindowsStoreAppHelper windowsStoreAppHelper)
    {
        _windowsStoreAppHelper = windowsStoreAppHelper;
    }

    public override async void OnStartup()
    {
        var experienceAppInstallDateTask = await _windowsStoreAppHelper.RetrieveExperienceAppInstallDate();

        // A null or empty result records nothing, so no entry is made when the date is
        // unavailable.
        if (!experienceAppInstallDateTask.IsNullOrEmpty())
        {
            Record("app.experience.installdate", experienceAppInstallDateTask);
        }        
    }
}
