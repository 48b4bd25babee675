using System.Resources;

namespace ZalreRia.SharedComponents.WordPrediction.Utilities
{
    using System;
    using System.Text.RegularExpressions;

    public static class Utilities
    {
        /// <summary>
        /// Null or whitespace gives an empty string. Tabs and line breaks become spaces, and runs
        /// of spaces collapse to one.
        /// </summary>
        public static string NormalizeInput(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            var trimmed = Regex.Replace(input, "\\t|\\n|\\r", " ");

            // TrimStart with an empty array trims leading whitespace.
            return Regex.Replace(trimmed, "[ ]{2,}", " ", RegexOptions.None).TrimStart(new char[0]);
        }

    	/// <summary>
    	/// Converts a language identifier (nb-NO) to a language pack (nb_NO) name
    	/// </summary>
    	public static string GetLanguagePackFromLanguage(this string language)
        {
            return language.Replace("-", "_");
        }

    	/// <summary>
    	/// Converts a language pack (nb_NO) name to a language identifier (nb-NO)
    	/// </summary>
    	public static string GetLanguageFromLanguagePack(this string languagePack)
        {
            return languagePack.Replace("_", "-");
        }

	}
}
