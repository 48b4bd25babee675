namespace Briteza.Bundle.Models.Installation
{
    /// <summary>
    /// The phases of an installation, in the order their steps run.
    /// </summary>
    public enum InstallationPhase
    {
        Preparing,
        Installing,
        Finalizing
    }
}
