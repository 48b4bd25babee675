namespace Frontend.Services
{
    /// <summary>
    /// The host application: its main window and its end.
    /// </summary>
    public interface IAppOrchestrator
    {
        void InitializeMainWindow();

        void ActivateMainWindow();

        void HideMainWindow();

        void OnInstallComplete();

        void OpenSupportLink();

        void Quit();
    }
}
