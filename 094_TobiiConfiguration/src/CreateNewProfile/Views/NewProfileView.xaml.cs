/*
 * Code-behind for the new-profile view. It starts the view model when loaded, runs TryApply from
 * the save button, and closes the hosting window when the view model raises CloseWindow.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Tobii.Configuration.CreateNewProfile.Controls;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.CreateNewProfile.ViewModels;

namespace Tobii.Configuration.CreateNewProfile.Views
{
    /// <summary>
    /// Interaction logic for NewProfileWindow.xaml
    /// </summary>
    public partial class NewProfileView
    {
        public NewProfileView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            // Moves the CloseWindow subscription from the old view model to the new one, so only
            // the current one can close the window. A DataContext of any other type would throw at
            // the cast.
            DataContextChanged += (sender, args) =>
            {
                if (args.OldValue != null)
                {
                    ((NewProfileViewModel)args.OldValue).CloseWindow -= ViewModelOnCloseWindow;
                }
                if (args.NewValue != null)
                {
                    ((NewProfileViewModel)args.NewValue).CloseWindow += ViewModelOnCloseWindow;
                }
            };
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CalibrationViewAutomationPeer(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (DataContext is NewProfileViewModel vm)
            {
                vm.Start();
            }
        }
        
        private void OnSave(object sender, RoutedEventArgs e)
        {
            if (DataContext is NewProfileViewModel vm)
            {
                // Save and the input area stay disabled while TryApply runs and remain disabled on
                // success. They are enabled again only after a rejected name.
                SaveButton.IsEnabled = false;
                ProfileInfo.IsEnabled = false;
                if (vm.TryApply() == false)
                {
                    SaveButton.IsEnabled = true;
                    ProfileInfo.IsEnabled = true;
                }
            }
        }

        private void ViewModelOnCloseWindow(object sender, EventArgs calibrationProcessEventArgs)
        {
            if (DataContext is NewProfileViewModel vm)
            {
                // Unsubscribes before closing so a second CloseWindow cannot act again. Without a
                // hosting window, nothing is closed.
                vm.CloseWindow -= ViewModelOnCloseWindow;
            }
            Window.GetWindow(this)?.Close();
        }
    }
}
