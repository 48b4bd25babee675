/*
 * One-way binding converter that turns a TaskSelection value into an int looked up in a table
 * built from the DictionaryEntry items of the Mappings list. Convert yields
 * DependencyProperty.UnsetValue when no list was set, the value is not a TaskSelection, or the key
 * has no mapping; ConvertBack throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using ZalreRia.EyeAssist.Common.Exceptions;
using ZalreRia.WindowsControl.Settings.Models;

namespace ZalreRia.WindowsControl.Settings.Views.Taskbar.Selection
{
    public class TaskSelectionToIntConverter : IValueConverter
    {
        private ArrayList _mappings;

        public TaskSelectionToIntConverter()
        {
            TypedMappings = new Dictionary<TaskSelection, int>();
        }

        public ArrayList Mappings
        {
            get
            {
                return _mappings;
            }
            // Only entries whose key is a TaskSelection and whose value is a string that parses as
            // an int are copied. For example, Value "2" maps to 2, while a boxed int 2 is skipped
            // because the as-cast yields null.
            set
            {
                _mappings = value;

                if (_mappings != null)
                {
                    foreach (var item in _mappings)
                    {
                        if (item is DictionaryEntry)
                        {
                            var entry = (DictionaryEntry) item;
                            var key = entry.Key;
                            int mappedValue;
                            if (key is TaskSelection && int.TryParse(entry.Value as string, out mappedValue))
                            {
                                // Add throws on a repeated key, and the table is never cleared, so
                                // assigning a second list adds to the first list's entries.
                                TypedMappings.Add(((TaskSelection)key), mappedValue);
                            }
                        }
                    }
                }
            }
        }

        private IDictionary<TaskSelection, int> TypedMappings { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Mappings == null || TypedMappings == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            if (value is TaskSelection)
            {
                var taskSelection = (TaskSelection) value;

                if (!TypedMappings.ContainsKey(taskSelection))
                {
                    return System.Windows.DependencyProperty.UnsetValue;
                }

                return TypedMappings[taskSelection];
            }

            return System.Windows.DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new UnsupportedMethodException("The method is not supported.");
        }
    }
}
