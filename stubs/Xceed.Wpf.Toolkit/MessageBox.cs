// Stands in for Xceed.Wpf.Toolkit.MessageBox of the Extended WPF Toolkit (not served): the
// question is asked with the system message box; a style for the toolkit's own box has no use there.
namespace Xceed.Wpf.Toolkit
{
    using System.Windows;

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, Style messageBoxStyle)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon, defaultResult);
        }
    }
}
