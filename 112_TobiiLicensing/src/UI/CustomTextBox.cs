/*
 * Formats license keys as they are entered: each typed, deleted, backspaced or pasted change is
 * rebuilt by FormatLicenseKey, which keeps alphabet characters, cuts the result to the pattern's
 * length and inserts the pattern's dashes. The key and text handlers mark events handled and write
 * Text and CaretIndex themselves. Pasting takes two steps: OnPasting stores the clipboard text and
 * caret, then CommandExecuted reformats after the Paste command. The alphabet and pattern sit in
 * static fields, so the last value set on any instance applies to all of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Tobii.Licensing.UI
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Exposed through static Get/Set accessors; the change callback copies each new value into
        /// the static _alphabet used for formatting and input checks.
        /// </summary>
        public static readonly DependencyProperty Alphabet = DependencyProperty.Register(nameof(Alphabet), typeof(string), typeof(CustomTextBox), new PropertyMetadata(string.Empty, AlphabetChanged));

        public static readonly DependencyProperty Pattern = DependencyProperty.Register(nameof(Pattern), typeof(string), typeof(CustomTextBox), new PropertyMetadata(string.Empty, PatternChanged));

        private const char Dash = '-';
        /// <summary>
        /// Set by OnPasting for the paste command that follows; these are per instance, unlike the
        /// alphabet and pattern.
        /// </summary>
        private string _pastedText;
        /// <summary>
        /// Empty until set: an empty alphabet rejects every character, and an empty pattern makes
        /// FormatLicenseKey return an empty string.
        /// </summary>
        private static string _alphabet = string.Empty;
        private static string _pattern = string.Empty;
        private int _caretIndex;

        public CustomTextBox()
        {
            PreviewKeyDown += TextBoxOnPreviewKeyDown;
            PreviewTextInput += TextBoxOnPreviewTextInput;
            // handledEventsToo is true, so these handlers run even after the TextBox's own
            // handling marks the event handled.
            AddHandler(PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            AddHandler(GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
            AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(CommandExecuted), true);
            // CommandExecuted reads the text and caret that this handler stores, so it relies on
            // this handler having run first for the same paste.
            DataObject.AddPastingHandler(this, OnPasting);
        }

        public static string GetAlphabet(DependencyObject obj)
        {
            return (string)obj?.GetValue(Alphabet);
        }

        public static void SetAlphabet(DependencyObject obj, string value)
        {
            obj?.SetValue(Alphabet, value);
        }

        public static string GetPattern(DependencyObject obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            return (string)obj.GetValue(Pattern);
        }

        public static void SetPattern(DependencyObject obj, string value)
        {
            obj?.SetValue(Pattern, value);
        }

        private static void AlphabetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is CustomTextBox textBox))
            {
                return;
            }

            // The value goes to a static field, so it affects every CustomTextBox, not only obj.
            _alphabet = (string)e.NewValue;
        }

        private static void PatternChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is CustomTextBox textBox))
            {
                return;
            }

            _pattern = (string)e.NewValue;
        }

        /// <summary>
        /// Selectively ignore MouseButton on a TextBox over a Button.
        /// </summary>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // find the visual parent that is a textbox
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            // if we found a textbox...
            if (parent != null)
            {
                var textBox = (TextBox)parent;
                // if it doesn't yet have keyboard focus...
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // Set keyboard focus.
                    textBox.Focus();
                    // Handling the click stops it from placing the caret, so it does not undo the
                    // select-all done on gaining focus.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Select all text in the TextBox.
        /// </summary>
        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            // get the textbox that was clicked on
            if (e.OriginalSource is TextBox textBox)
            {
                // select all text in the textbox
                textBox.SelectAll();
            }
        }

        private static void TextBoxOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as CustomTextBox;
            if (textBox == null)
            {
                return;
            }

            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            string newLicenseKey = textBox.Text;
            int caretIndex = textBox.CaretIndex;

            // Delete Forward
            if (e.Key == Key.Delete && caretIndex < newLicenseKey.Length)
            {
                int removeIndex = caretIndex;
                // Removes one character with no selection, otherwise the selection length, counted
                // from the caret.
                int removeLength = textBox.SelectionLength == 0 ? 1 : textBox.SelectionLength;

                newLicenseKey = newLicenseKey.Remove(removeIndex, removeLength);
                textBox.Text = FormatLicenseKey(newLicenseKey);

                textBox.CaretIndex = caretIndex; // Remain cursor position

                e.Handled = true;
            }

            // Backspace
            if (e.Key == Key.Back && caretIndex > 0)
            {
                int removeIndex = caretIndex - 1;
                int removeLength = 1;

                // Also remove "-" char 
                if (removeIndex > 0)
                {
                    // If a dash precedes the removed character, it is removed too. Example: in
                    // "ABC-D" with the caret at 5, removeIndex 4 becomes 3, so "-D" is removed,
                    // leaving "ABC" with the caret at 3.
                    if (newLicenseKey[removeIndex - 1] == Dash)
                    {
                        removeLength++;
                        removeIndex--;
                        caretIndex -= 1;
                    }
                }

                newLicenseKey = newLicenseKey.Remove(removeIndex, removeLength);
                textBox.Text = FormatLicenseKey(newLicenseKey);

                // Example: with the caret at 4, right after the dash in "ABC-D", the dash is
                // removed, "ABCD" reformats to "ABC-D" and the caret lands at 3.
                textBox.CaretIndex = caretIndex -= 1; // Move to next position
                e.Handled = true;
            }
        }

        private static void TextBoxOnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = sender as CustomTextBox;
            if (textBox == null)
            {
                return;
            }

            // Always handled, so the TextBox never inserts input itself; accepted input is written
            // through Text below.
            e.Handled = true;
            var text = e.Text.ToUpper(CultureInfo.InvariantCulture);
            // Input is upper-cased first; a single character outside the alphabet rejects the
            // whole input.
            if (string.IsNullOrWhiteSpace(text) || text.Any(c => !_alphabet.Contains(c)))
            {
                return;
            }

            string newLicenseKey = textBox.Text;
            int caretIndex = textBox.CaretIndex;

            if (textBox.SelectionLength > 0)
            {
                // The selection is removed, but the insert still uses the caret index read above.
                newLicenseKey = newLicenseKey.Remove(textBox.SelectionStart, textBox.SelectionLength);
            }

            // Insert value
            string formattedLicenseKey = FormatLicenseKey(newLicenseKey.Insert(caretIndex, text));

            // Do not count new inserted dash 
            if (text.Length == 1 && text[0] == Dash && formattedLicenseKey.Length == newLicenseKey.Length)
            {
                // A typed dash that formatting absorbed steps the caret back, so the +1 below
                // leaves it in place. Example: "ABC-D", caret 1, typing "-" gives "A-BC-D", which
                // formats back to "ABC-D", so the caret ends at 1.
                caretIndex -= 1;
            }

            // Move caret index if new caret index char is dash
            if (text.Length > 0 && formattedLicenseKey.Length > caretIndex)
            {
                if (caretIndex > 0)
                {
                    // Skips a dash that lands at the caret. Example: "ABC", caret 3, typing "D"
                    // formats to "ABC-D"; index 3 holds the dash, so the caret becomes 4, then 5.
                    if (formattedLicenseKey[caretIndex] == Dash)
                    {
                        caretIndex = caretIndex + 1;
                    }
                }
            }

            textBox.Text = formattedLicenseKey;
            textBox.CaretIndex = caretIndex += 1; // ++ Next
        }

        /// <summary>
        /// Only the pattern's length and dash positions are used; its other characters are never
        /// compared.
        /// </summary>
        private static string FormatLicenseKey(string newLicenseKey)
        {
            var sb = new StringBuilder();
            foreach (var c in newLicenseKey)
            {
                // Patten size limit
                if (sb.Length >= _pattern.Length)
                {
                    break;
                }

                // Can I input this char
                if (!_alphabet.Contains(c))
                {
                    continue;
                }

                // Add dash where the pattern has one
                if (_pattern[sb.Length] == Dash)
                {
                    sb.Append(Dash);
                }

                // not auto dash , and value is ok 
                if (c != Dash)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        private void CommandExecuted(object sender, RoutedEventArgs e)
        {
            var eventArgs = e as ExecutedRoutedEventArgs;
            if (eventArgs == null)
            {
                return;
            }
            if (eventArgs.Command == ApplicationCommands.Paste)
            {
                var textBox = sender as CustomTextBox;
                if (textBox == null)
                {
                    return;
                }

                // Paste and blank
                e.Handled = true;

                // Only the length of the filtered clipboard text is used, to place the caret.
                var pastedFormatText = new string(_pastedText.ToUpperInvariant()
                                                             .Where(c => _alphabet.Contains(c))
                                                             .Select(c => c).ToArray());

                // Only the box's current text is reformatted; this method does not insert the
                // pasted characters.
                var formatText = FormatLicenseKey(textBox.Text.ToUpper((CultureInfo.InvariantCulture)));

                int dashCount = 0;
                if (!string.IsNullOrEmpty(formatText))
                {
                    int index = 0;
                    // Steps over the pasted length from the stored caret and counts the dashes it
                    // crosses. Example: "ABC-DEF", caret 2, two characters: C, then a dash, then
                    // D, so the caret becomes 2 + 1 + 2 = 5.
                    while (index < pastedFormatText.Length &&
                           _caretIndex + index + dashCount < formatText.Length)
                    {
                        if (formatText[_caretIndex + index + dashCount].Equals(Dash))
                        {
                            dashCount++;
                        }
                        else
                        {
                            index++;
                        }
                    }
                }

                textBox.Text = formatText;
                textBox.CaretIndex = _caretIndex + dashCount + pastedFormatText.Length;
            }
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            var textBox = sender as CustomTextBox;
            if (textBox == null)
            {
                return;
            }

            // Disable paste action
            e.Handled = true;

            // Verify pasted content.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                return;
            }

            // Non-string data becomes empty; without text data the earlier values stay.
            _pastedText = e.SourceDataObject.GetData(DataFormats.Text) as string ?? string.Empty;
            _caretIndex = textBox.CaretIndex;
        }
    }
}
