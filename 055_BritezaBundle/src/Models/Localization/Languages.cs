/*
 * Catalog of supported UI languages, exposed as static properties, with lookups by culture code.
 * The static constructor uses reflection to gather every public static property of type Language
 * into AllLanguages, and keeps the ones flagged as root in RootLanguages; the lookups below search
 * those sequences. Non-root entries, such as the Spanish variants other than es-MX, are resolved
 * to a root through GetRootLanguage's two-letter prefix match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Briteza.Bundle.Models.Localization;

/// <summary>
/// Supported UI languages.
/// </summary>
public static class Languages
{
    static Languages()
    {
        var languages = new List<Language>();
        // Only properties typed Language are collected, so AllLanguages and RootLanguages, which
        // are typed as sequences, are skipped; adding a new Language property is enough to
        // register it.
        foreach (var property in typeof(Languages).GetProperties(BindingFlags.Static | BindingFlags.Public))
        {
            if (property.PropertyType == typeof(Language))
            {
                // Each getter builds a new instance, so the collected objects are not the ones
                // later property reads return; Language equality by Code makes them compare equal
                // anyway.
                if (property.GetValue(null) is Language language)
                {
                    languages.Add(language);
                }
            }
        }

        AllLanguages = languages;
        // RootLanguages is a deferred Where over the collected list and is filtered again on each
        // enumeration.
        RootLanguages = AllLanguages.Where(language => language.IsRootLanguage);
    }

    public static Language Afrikaans => new("Afrikaans", "af-ZA", true);
    public static Language AmericanEnglish => new("English (US)", "en-US", true);
    public static Language Arabic => new("العربية", "ar-SA", true);
    public static Language Armenian => new("հայերեն", "hy-AM", true);
    public static Language BrazilianPortuguese => new("Português (BR)", "pt-BR", true);
    public static Language Bulgarian => new("български", "bg-BG", true);
    public static Language Croatian => new("Hrvatski", "hr-HR", true);
    public static Language Czech => new("Čeština", "cs-CZ", true);
    public static Language Danish => new("Dansk", "da-DK", true);
    public static Language Dutch => new("Nederlands", "nl-NL", true);
    public static Language Estonian => new("Eesti", "et-EE", true);
    public static Language Finnish => new("Suomi", "fi-FI", true);
    public static Language French => new("Français", "fr-FR", true);
    public static Language German => new("Deutsch", "de-DE", true);
    public static Language Hebrew => new("עברית", "he-IL", true);
    public static Language Hungarian => new("Magyar", "hu-HU", true);
    public static Language Icelandic => new("Íslenska", "is-IS", true);
    public static Language Italian => new("Italiano", "it-IT", true);
    public static Language Japanese => new("日本語", "ja-JP", true);

    /// <summary>
    /// The Spanish culture is by default "es-MX"
    /// Please refer to https://learn.microsoft.com/en-us/dotnet/api/system.globalization.cultureinfo.getcultures?redirectedfrom=MSDN&view=net-6.0#remarks
    /// </summary>
    public static Language SpanishMexico => new("Español (Mexico)", "es-MX", true);

    /// <summary>
    /// Spanish cultures for other countries will be mapped to the Spanish culture "es-MX"
    /// </summary>
    public static Language SpanishArgentina => new("Español (Argentina)", "es-AR", false);

    public static Language SpanishCostaRica => new("Español (Costa Rica)", "es-CR", false);
    public static Language SpanishChile => new("Español (Chile)", "es-CL", false);
    public static Language Spanish => new("Español (España)", "es-ES", false);
    public static Language Norwegian => new("Norsk", "nb-NO", true);
    public static Language Polish => new("Polski", "pl-PL", true);
    public static Language Russian => new("Русский", "ru-RU", true);
    public static Language SimplifiedChinese => new("简体中文（中华人民共和国）", "zh-CN", true);
    public static Language Slovenian => new("Slovenščina", "sl-SI", true);
    public static Language Swedish => new("Svenska", "sv-SE", true);

    public static IEnumerable<Language> AllLanguages { get; }

    public static IEnumerable<Language> RootLanguages { get; }

    public static Language? GetLanguage(string? languageCode)
    {
        if (string.IsNullOrWhiteSpace(languageCode))
        {
            return null;
        }

        // The match is exact but ignores case, so "ES-ar" finds SpanishArgentina; an unknown code
        // gives null.
        return AllLanguages.FirstOrDefault(language => string.Equals(languageCode, language.Code, StringComparison.OrdinalIgnoreCase));
    }

    public static Language? GetRootLanguage(string? languageCode)
    {
        if (string.IsNullOrWhiteSpace(languageCode) || languageCode.Length < 2)
        {
            return null;
        }

        // Matches on the first two characters only: "es-AR" and "es-ES" both map to SpanishMexico,
        // the only root entry starting with "es", and "pt-PT" maps to BrazilianPortuguese; when no
        // root shares the prefix the result is null.
        return RootLanguages?.FirstOrDefault(language => string.Equals(languageCode.Substring(0, 2), language.Code.Substring(0, 2), StringComparison.OrdinalIgnoreCase));
    }

    public static string? GetCountryCode(string? languageCode)
    {
        // Returns everything after the first three characters, expecting an "xx-YY" shape: "es-AR"
        // gives "AR", while "en" or "en-" give null.
        return languageCode?.Length > 3 ? languageCode.Substring(3) : null;
    }
}
