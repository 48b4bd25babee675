using Frontend.Domain;

namespace Frontend.Services
{
    /// <summary>
    /// The host's side of the Burn engine: what the wizard is set to do and whether the bundle
    /// updates an installed one.
    /// </summary>
    public interface IBurnOrchestrator
    {
        InstallerGuideActions CurrentInstallerGuideAction { get; set; }

        bool IsUpdate { get; }
    }
}
