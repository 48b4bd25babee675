namespace Frontend.VisualFlow
{
    /// <summary>
    /// The transitions a page can ask the shell for.
    /// </summary>
    public enum StateTransition
    {
        Next,
        Quit,
        NotInstalled,
        AlreadyInstalled,
        ConfirmUninstall,
        Update,
        Uninstall,
        Repair,
        InstallationSuccess,
        InstallationSuccessRestartInitiated,
        InstallationSuccessRestartRequired,
        InstallationError,
        MarkCompleted
    }
}
