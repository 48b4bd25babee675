/*
 * Lists the severity levels a caller can pass to TecMessageBox.Show.
 */
namespace Tobii.QuavaRia.Server.Presentation
{
    public enum TecMessageBoxSeverity
    {
        None,
        Debug,
        Error,
        Question,
        Warning,
        Information
    }
}
