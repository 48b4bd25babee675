namespace ZalreRia.SharedComponents.Localization
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Translated texts by key, in the current language.
    /// </summary>
    public interface ILocalizedResources
    {
        event EventHandler<CultureChangedEventArgs> CultureChanged;

        CultureInfo CurrentCulture { get; }

        /// <summary>
        /// The text of <paramref name="key"/> in the current language; null when there is none.
        /// </summary>
        string GetTranslation(string key);
    }
}
