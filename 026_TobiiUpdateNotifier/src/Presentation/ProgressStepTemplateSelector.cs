/*
 * Chooses the ControlTemplate for a list box item from its position, given the item container and
 * its ListBox as the two binding values. Index 0 gets the first-item template, the last index gets
 * the last-item template and any other index gets the middle template. Each template is looked up
 * in the main window's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Tobii.UpdateNotifier.Presentation
{
    public class ProgressStepTemplateSelector : IMultiValueConverter
    {

        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var window = Application.Current.MainWindow;
            ListBoxItem listBoxItem = null;
            ListBox parent = null;

            if (values.Length > 0 && values[0] is ListBoxItem)
                listBoxItem = (ListBoxItem)values[0];
            if (values.Length > 1 && values[1] is ListBox)
                parent = (ListBox)values[1];

            var itemCount = -1;
            var itemPosition = -1;

            if (listBoxItem != null && parent != null)
            {
                itemCount = parent.Items.Count;
                itemPosition = parent.ItemContainerGenerator.IndexFromContainer(listBoxItem);
            }

            // The first check wins, so a single item gets the first template. If either value is
            // missing, position -1 and count -1 match neither test, giving the middle template.
            if (itemPosition == 0) return window.FindResource("ListBoxItemPresentationUnitFirstButton") as ControlTemplate;
            if (itemPosition == itemCount - 1) return window.FindResource("ListBoxItemPresentationUnitLastButton") as ControlTemplate;

            return window.FindResource("ListBoxItemPresentationUnitButton") as ControlTemplate;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException(); }

        #endregion
    }
}
