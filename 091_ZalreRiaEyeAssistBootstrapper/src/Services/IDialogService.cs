namespace ZalreRia.EyeAssist.Bootstrapper.Services
{
    /// <summary>
    /// Shows messages to the user: message boxes in interactive runs, console lines in silent runs.
    /// </summary>
    public interface IDialogService
    {
        void ShowMessage(string title, string message);

        void ShowWarningMessage(string title, string message);

        void ShowErrorMessage(string title, string message);

        /// <summary>
        /// Returns true when the user confirms.
        /// </summary>
        bool ShowOptionDialog(string title, string message);
    }
}
