/*
 * Code-behind for the profile name input box. It checks typed and pasted text against the view
 * model's validation, selects all the text on focus or double-click, and puts focus back on the
 * box whenever the error text becomes non-empty. The error-text watcher is attached in Loaded and
 * detached in Unloaded, and loading also clears the host window's Topmost flag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.CreateNewProfile.ViewModels;

namespace Tobii.Configuration.CreateNewProfile.Controls
{
    public partial class ProfileInfoControl
    {
        public ProfileInfoControl()
        {
            InitializeComponent();

            ProfileName.GotKeyboardFocus += ProfileNameOnGotKeyboardFocus;
            ProfileName.MouseDoubleClick += ProfileNameOnMouseDoubleClick;
            ProfileName.PreviewTextInput += ProfileNameOnPreviewTextInput;

            // Pasted text does not pass through PreviewTextInput, so the pasting handler applies
            // the same validation separately.
            DataObject.AddPastingHandler(ProfileName, PasteHandler);

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Detaches the Text watcher added in OnLoaded, so it does not stay attached once the
            // control leaves the tree.
            DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock))
                .RemoveValueChanged(ErrorMessage, OnErrorMessageChanged);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CalibrationViewAutomationPeer(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var window = Window.GetWindow(this);

            if (window != null)
            {
                // Topmost is cleared on the hosting window, if there is one, each time this
                // control loads.
                window.Topmost = false;
            }

            ProfileName.Focus();

            // Focus the input if the text box gets an error message that a user needs to correct
            var errorMessageTextBox = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
            // The handler is added on every Loaded and removed on Unloaded, so it is attached
            // only once at a time.
            errorMessageTextBox.RemoveValueChanged(ErrorMessage, OnErrorMessageChanged);
            errorMessageTextBox.AddValueChanged(ErrorMessage, OnErrorMessageChanged);
        }

        private void OnErrorMessageChanged(object sender, EventArgs eventArgs)
        {
            if (!string.IsNullOrEmpty(ErrorMessage.Text))
            {
                ProfileName.Focus();
            }
        }

        /// <summary>
        /// Non-text clipboard data is let through unchecked; text that fails validation cancels the
        /// whole paste, so none of it is inserted.
        /// </summary>
        private void PasteHandler(object sender, DataObjectPastingEventArgs dataObjectPastingEventArgs)
        {
            // See if we have text on the clipboard
            if (!dataObjectPastingEventArgs.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                return;
            }

            // Get the text and check if it's valid profile name
            var textToPaste = dataObjectPastingEventArgs.SourceDataObject.GetData(DataFormats.Text) as string;

            if (!ValidateText(textToPaste))
            {
                dataObjectPastingEventArgs.CancelCommand();
            }           
        }

        /// <summary>
        /// Returns false when DataContext is not a NewProfileViewModel, so without one all typed
        /// and pasted text is rejected.
        /// </summary>
        private bool ValidateText(string text)
        {
            return DataContext is NewProfileViewModel newProfileViewModel
                   && newProfileViewModel.ValidateTextInput(text);
        }

        private void ProfileNameOnPreviewTextInput(object sender, TextCompositionEventArgs textCompositionEventArgs)
        {
            if (!ValidateText(textCompositionEventArgs.Text))
            {
                // Marking the event handled keeps the rejected text out of the box.
                textCompositionEventArgs.Handled = true;
            }
        }

        private void ProfileNameOnMouseDoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            ProfileName.SelectAll();
        }

        /// <summary>
        /// Selecting all on focus lets the next keystroke replace the whole name.
        /// </summary>
        private void ProfileNameOnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
        {
            ProfileName.SelectAll();
        }
    }
}
