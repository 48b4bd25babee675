/*
 * Code-behind for a maximized window that lists keyboard layouts. When a KeyboardViewModel is
 * attached, it receives a page size derived from the grid resources. Checking a layout radio
 * button passes that button's Tag to the view model as the chosen language.
 */
using System.Windows;
using System.Windows.Controls;
using ZalreRia.EyeAssist.Common.View;
using ZalreRia.SharedComponents.DisplayAreaHandling;
using ZalreRia.WindowsControl.Settings.ViewModels.Keyboard;

namespace ZalreRia.WindowsControl.Settings.Views.Keyboard
{
    /// <summary>
    /// Interaction logic for KeyboardLayoutPickerView.xaml
    /// </summary>
    public partial class KeyboardLayoutPickerView : MaximizedWindowBase
    {
        public KeyboardLayoutPickerView(IEyeTrackedScreenProvider eyeTrackedScreenProvider)
        {
            EyeTrackedScreenProvider = eyeTrackedScreenProvider;
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            var viewModel = (KeyboardViewModel)eventArgs.NewValue;
            if (viewModel != null)
            {
                // Page size is columns times rows, read from the XAML resources, which must both
                // be boxed ints; for example, 3 columns and 4 rows give 12 layouts per page.
                viewModel.KeyboardLayoutsPerPage = (int)Resources["ColumnsAmount"] * (int)Resources["RowsAmount"];
            }
        }

        private void LayoutRadioButtonOnChecked(object sender, RoutedEventArgs routedEventArgs)
        {
            var viewModel = (KeyboardViewModel)DataContext;
            var radioButton = (RadioButton)sender;
            if (viewModel != null && radioButton != null)
            {
                // Every layout button needs a Tag, because ToString is called on it.
                viewModel.UpdateSelectedLanguage(radioButton.Tag.ToString());
            }
        }
    }
}
