/*
 * Shows a single-button modal message over an owner window, bound to a MessageBoxViewModel that is
 * set as its DataContext. Show builds the box through Create, runs it modally and returns its
 * DialogResult. While loaded, the window is flagged for external eye-tracking desktop control, and
 * the flag is cleared on closing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.UpdateNotifier.EyeControl;
using ZalreRia.FrameworkAbstraction.Client.Wpf;

namespace Tobii.UpdateNotifier.Presentation.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageBox.xaml
    /// </summary>
    public partial class MessageBox
    {
        internal MessageBox()
        {
            this.InitializeComponent();

            this.ViewModel = new MessageBoxViewModel();
            this.DataContext = this.ViewModel;

            this.Loaded += this.OnLoaded;
            this.Closing += this.OnClosing;
        }

        /// <summary>
        /// This private hiding setter is reached from Create and sizes the box to the owner's
        /// ActualWidth and ActualHeight at that moment.
        /// </summary>
        private new Window Owner
        {
            get
            {
                return base.Owner;
            }

            set
            {
                base.Owner = value;
                if (value != null)
                {
                    this.Width = this.Owner.ActualWidth;
                    this.Height = this.Owner.ActualHeight;
                }
            }
        }

        private MessageBoxViewModel ViewModel { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!this.MarkAsEyeTracked(true))
            {
                Log.Warn("Failed to mark MessageBox as eye tracked for external desktop control applications.");
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!this.MarkAsEyeTracked(false))
            {
                Log.Warn("Failed to unmark MessageBox as eye tracked for external desktop control applications.");
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs eventArgs)
        {
            var button = (Button)sender;

            // A cancel button yields false and any other button yields true; assigning
            // DialogResult on a modal window also closes it, which ends ShowDialog.
            this.DialogResult = !button.IsCancel;
        }

        public static bool? Show(string message, Window owner, string buttonText)
        {
            bool? dialogResult = null;

            var messageBox = Create(message, owner, buttonText);
            if (messageBox != null)
            {
                dialogResult = messageBox.ShowDialog();
            }

            return dialogResult;
        }

        private static MessageBox Create(string message, Window owner, string buttonText)
        {
            // The nested ViewModel initializer fills the instance the constructor already created
            // rather than replacing it, so the DataContext binding keeps pointing at it; a null
            // message or button text throws from the view model setters.
            return new MessageBox()
            {
                ViewModel =
                {
                    Message = message,
                    ButtonText = buttonText
                },
                Owner = owner
            };
        }
    }
}
