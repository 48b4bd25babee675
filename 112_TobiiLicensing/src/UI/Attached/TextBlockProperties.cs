/*
 * Lets XAML attach a string of inline markup to a TextBlock and shows it as formatted inlines.
 * Setting the attached value runs the change callback, which wraps the string in a TextBlock
 * element, parses it with the XAML reader and replaces the target's Inlines with the parsed ones.
 * Values set on other element types, or null, are stored but render nothing.
 */
namespace Tobii.Licensing.UI.Attached
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Xml;

    public static class TextBlockProperties
    {
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlockProperties),
            new FrameworkPropertyMetadata(FormattedTextPropertyChanged));

        public static void SetFormattedText(DependencyObject dependencyObject, string value)
        {
            dependencyObject?.SetValue(FormattedTextProperty, value);
        }

        public static string GetFormattedText(DependencyObject dependencyObject)
        {
            return dependencyObject == null
                ? String.Empty
                : (string)dependencyObject.GetValue(FormattedTextProperty);
        }

        private static void InsertTextAsInlines(string text, InlineCollection inlines)
        {
            // Example: text "Hello <Bold>world</Bold>" parses to a TextBlock holding a Run and a
            // Bold; the default presentation namespace lets elements be written without prefixes.
            var xmlTemplate =
                "<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>{0}</TextBlock>";
            var xml = string.Format(CultureInfo.InvariantCulture, xmlTemplate, text);

            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                var textBlock = (TextBlock)XamlReader.Load(reader);

                var loadedInlines = textBlock.Inlines;
                var newInlines = new Inline[loadedInlines.Count];
                loadedInlines.CopyTo(newInlines, 0);

                inlines.Clear();
                inlines.AddRange(newInlines);
            }
        }

        private static void FormattedTextPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var textBlock = dependencyObject as TextBlock;

            if (textBlock != null)
            {
                var text = e.NewValue as string;

                if (text != null)
                {
                    // Any parse failure is swallowed, and because it happens before Clear, the
                    // target keeps its previous inlines.
                    try
                    {
                        InsertTextAsInlines(text, textBlock.Inlines);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
