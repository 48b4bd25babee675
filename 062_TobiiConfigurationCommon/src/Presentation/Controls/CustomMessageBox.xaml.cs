using System.Windows;
using System.Windows.Controls;
using Tobii.Configuration.Common.Localization;

namespace Tobii.Configuration.Common.Presentation.Controls
{
    /// <summary>
    /// The application's message box: the message and one button per answer, with the button
    /// texts taken from the language resources unless given.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        private MessageBoxResult _result = MessageBoxResult.None;

        private CustomMessageBox(Window owner, string messageBoxText, string caption)
        {
            InitializeComponent();
            if (owner != null && owner.IsVisible)
            {
                Owner = owner;
            }
            Title = caption;
            MessageText.Text = messageBoxText;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return Show(null, messageBoxText, caption, button, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return Show(null, messageBoxText, caption, button, icon, defaultResult);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            var messageBox = new CustomMessageBox(owner, messageBoxText, caption);
            switch (button)
            {
                case MessageBoxButton.OK:
                    messageBox.AddButton(LanguageResources.General_Button_Done, MessageBoxResult.OK, defaultResult);
                    break;
                case MessageBoxButton.OKCancel:
                    messageBox.AddButton(LanguageResources.General_Button_Done, MessageBoxResult.OK, defaultResult);
                    messageBox.AddButton(LanguageResources.General_Button_Cancel, MessageBoxResult.Cancel, defaultResult);
                    break;
                case MessageBoxButton.YesNo:
                    messageBox.AddButton(LanguageResources.General_Button_Yes, MessageBoxResult.Yes, defaultResult);
                    messageBox.AddButton(LanguageResources.General_Button_No, MessageBoxResult.No, defaultResult);
                    break;
                case MessageBoxButton.YesNoCancel:
                    messageBox.AddButton(LanguageResources.General_Button_Yes, MessageBoxResult.Yes, defaultResult);
                    messageBox.AddButton(LanguageResources.General_Button_No, MessageBoxResult.No, defaultResult);
                    messageBox.AddButton(LanguageResources.General_Button_Cancel, MessageBoxResult.Cancel, defaultResult);
                    break;
            }
            messageBox.ShowDialog();
            return messageBox._result;
        }

        public static MessageBoxResult ShowOkCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            var messageBox = new CustomMessageBox(null, messageBoxText, caption);
            messageBox.AddButton(okButtonText, MessageBoxResult.OK, MessageBoxResult.OK);
            messageBox.AddButton(cancelButtonText, MessageBoxResult.Cancel, MessageBoxResult.OK);
            messageBox.ShowDialog();
            return messageBox._result;
        }

        public static MessageBoxResult ShowOk(string messageBoxText, string caption, string okButtonText, MessageBoxImage icon)
        {
            var messageBox = new CustomMessageBox(null, messageBoxText, caption);
            messageBox.AddButton(okButtonText, MessageBoxResult.OK, MessageBoxResult.OK);
            messageBox.ShowDialog();
            return messageBox._result;
        }

        private void AddButton(string text, MessageBoxResult result, MessageBoxResult defaultResult)
        {
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0), IsDefault = result == defaultResult };
            button.Click += (sender, args) =>
            {
                _result = result;
                Close();
            };
            Buttons.Children.Add(button);
        }
    }
}
