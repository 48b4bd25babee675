/*
 * Exposes the installed language packs by English name, lookup by index, and two ways to choose
 * the current pack: by display name or by list index.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Models.LanguagePacks
{
    using System.Collections.Generic;

    public interface ILanguagePackHandler
    {
        int LanguageCount { get; }

        string CurrentLanguagePackName { get; }

        IList<string> LanguagePackList { get; }

        string GetLanguageAt(int index);

        void SetCurrentLanguagePackName(bool isAppLangPack, string languagePackName);

        void SetCurrentLanguagePack(int index);
    }
}
