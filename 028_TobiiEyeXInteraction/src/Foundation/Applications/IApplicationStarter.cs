/*
 * Lists the launchable applications and declares a starter that launches one asynchronously,
 * reporting a bool result and optionally waiting for exit.
 */
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Foundation.Applications
{
    public enum TobiiApplication
    {
        InteractionEngine,
        EyeXInteraction,
        Configuration,
        EyeXIntro,
        EyeXProductOverview,
        TroubleShoot,
        TestEyeTracking,
        Settings,
        NewTroubleshooter
    }

    public interface IApplicationStarter
    {
        TobiiApplication TobiiApplication { get; }
        Task<bool> Start(bool waitForExit);
    }
}
