#region

using System.Windows;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Foundation.Bootstrapping;
using Tobii.Experience.Logging.Abstractions;

#endregion

namespace Tobii.EyeX.Interaction;

public partial class App : Application
{
    /// <summary>
    /// Installer-driven closing and suppressed Windows error dialogs are set up in the constructor,
    /// before any startup code runs.
    /// </summary>
    public App()
    {
        // We need a proper way to close the app as a response to the installer messages
        AppHelper.MakeAppClosableByInstallers(this);

        AppHelper.DisableWindowsErrorMessages();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // Forced debug logging starts before base.OnStartup, so it is active before the Startup
        // event is raised.
        var forcedDebugLoggingHelper = new ForcedDebugLoggingHelper();
        forcedDebugLoggingHelper.Start();

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        this.LogInfo($"Application exited with code: {e.ApplicationExitCode}");

        base.OnExit(e);
    }
}
