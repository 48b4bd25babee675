namespace Tobii.Cx.Popup.Common.NameProviders
{
    /// <summary>
    /// Product names, registry paths and file names of one product system's pop-up programs.
    /// An empty value means the product has no such program.
    /// </summary>
    public interface INameProvider
    {
        string ProductStartMenuFolderName { get; }

        string UpdateNotifierProductName { get; }
        string UpdateNotifierRunRegistryValueName { get; }
        string UpdateNotifierTaskName { get; }
        string UpdateNotifierTaskFile { get; }
        string UpdateNotifierEventLogSourceName { get; }
        string UpdateNotifierExecutableName { get; }

        string WelcomeGuideProductName { get; }
        string WelcomeGuideEventLogSourceName { get; }

        string WelcomeCenterProductName { get; }
        string WelcomeCenterEventLogSourceName { get; }

        string RegistrySubKeyUpdateNotifier { get; }
        string RegistrySubKeyWelcomeGuide { get; }
        string RegistrySubKeyVip { get; }
    }
}
