namespace Frontend.Domain
{
    /// <summary>
    /// What the wizard is set to do with the bundle.
    /// </summary>
    public enum InstallerGuideActions
    {
        DoNothing,
        Install,
        Uninstall,
        Update
    }
}
