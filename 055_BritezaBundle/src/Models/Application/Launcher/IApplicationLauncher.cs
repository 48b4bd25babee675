namespace Briteza.Bundle.Models.Application.Launcher
{
    /// <summary>
    /// Starts the installed application.
    /// </summary>
    public interface IApplicationLauncher
    {
        void Launch();
    }
}
