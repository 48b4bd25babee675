using System;
using System.Windows.Controls;
using System.Windows.Markup;
using Tobii.Cx.Popup.Common.Logging;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public static class TextUtils
    {
        /// <summary>
        /// Converts a string to formatted string with bold text. If input text
        /// contains placeholders for bold start and end, non-bold part
        /// before these placeholders are made bold.
        /// </summary>
        /// <param name="input">Input text
        /// Use {0} for bold start and {1} for bold end.</param>
        /// <returns>TextBlock</returns>
        public static TextBlock FormatBoldString(string input)
        {
            return FormatBoldString(input, false);
        }

        /// <summary>
        /// Converts a string to formatted string with bold text. If input text
        /// contains placeholders for bold start and end, non-bold part
        /// before these placeholders are made bold.
        /// </summary>
        /// <param name="input">Input text
        /// Use {0} for bold start and {1} for bold end.</param>
        /// <param name="wrapText">If true, then the text will be wrapped in the TextBlock.</param>
        /// <returns>TextBlock</returns>
        public static TextBlock FormatBoldString(string input, bool wrapText)
        {
            return FormatBoldString(input, wrapText, false);
        }

        /// <summary>
        /// Converts a string to formatted string with bold text. If input text
        /// contains placeholders for bold start and end, non-bold part
        /// before these placeholders are made bold.
        /// </summary>
        /// <param name="input">Input text
        /// Use {0} for bold start and {1} for bold end.</param>
        /// <param name="wrapText">If true, then the text will be wrapped in the TextBlock.</param>
        /// <param name="centerAlignText">If true, then the text will be centered in the block.</param>
        /// <returns>TextBlock</returns>
        public static TextBlock FormatBoldString(string input, bool wrapText, bool centerAlignText)
        {
            TextBlock title = null;
            if (input != null)
            {
                input = input.Replace("&", "&amp;").Replace("<", "&lt;");
                if (input.IndexOf("{0}") > -1 && input.IndexOf("{1}") > -1)
                    input = String.Format(input, "<Bold>", "</Bold>");

                string xamlString = string.Format(
                    "<TextBlock xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" {0} {1} {2}>{3}</TextBlock>",
                    wrapText ? "TextWrapping=\"Wrap\"" : string.Empty,
                    centerAlignText ? "TextAlignment=\"Center\"" : string.Empty,
                    "xml:space=\"preserve\"",
                    input);

                try
                {
                    title = XamlReader.Parse(xamlString) as TextBlock;
                }
                catch (Exception ex)
                {
                    Log.Warn("Could not format bold text", ex);
                    throw;
                }
            }

            return title;
        }
    }
}
