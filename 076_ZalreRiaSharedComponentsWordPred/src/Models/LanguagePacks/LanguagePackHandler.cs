/*
 * Finds installed language packs by scanning the subfolders of an installation folder for names
 * shaped like xx_YY that map to a known culture, and lists them by English culture name. The list
 * is read lazily by whichever of LanguageCount, LanguagePackList or GetLanguageAt runs first and
 * is then cached for the object's life. Choosing a pack turns a culture name such as nb-NO into
 * the pack form nb_NO and stores it, together with an application-pack flag, in the shared
 * IPredictionOptions.
 */
using System.Text.RegularExpressions;
using ZalreRia.SharedComponents.WordPrediction.Utilities;

namespace ZalreRia.SharedComponents.WordPrediction.Models.LanguagePacks
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public class LanguagePackHandler : ILanguagePackHandler
    {
        private readonly IPredictionOptions _predictionOptions;
        private readonly string _appLanguage;
        private readonly string _languagePackInstallationFolder;
        private readonly IDirectoryWrapper _directoryWrapper;
        /// <summary>
        /// Cached English names of installed packs; null until the first read, and never reloaded
        /// afterwards, even when that first read found nothing.
        /// </summary>
        private List<string> _languages;

        public LanguagePackHandler(IPredictionOptions predictionOptions, string appLanguage, string languagePackInstallationFolder, IDirectoryWrapper directoryWrapper)
        {
            this._predictionOptions = predictionOptions;
            this._appLanguage = appLanguage;
            _languagePackInstallationFolder = languagePackInstallationFolder;
            _directoryWrapper = directoryWrapper;
        }

        public int LanguageCount
        {   
            get
            {
                if (this._languages == null)
                {
                    this._languages = ReadLanguagePacksFromDisk();
                }

                // LanguagePackList returns the cache that was just filled above, so the disk is
                // not read a second time.
                return LanguagePackList.Count();
            }
        }

        public string CurrentLanguagePackName
        {
            // Turns the stored pack name back into a culture name, e.g. en_US to en-US, and
            // returns its English name; GetCultureInfo throws if the stored value is null or is
            // not a known culture.
            get { return CultureInfo.GetCultureInfo(this._predictionOptions.CurrentLanguagePack.GetLanguageFromLanguagePack()).EnglishName; }
        }

        public IList<string> LanguagePackList
        {
            get
            {
                if (this._languages == null)
                {
                    this._languages = ReadLanguagePacksFromDisk();
                }

                return this._languages;
            }
        }

        public string GetLanguageAt(int index)
        {
            if (this._languages == null)
            {
                this._languages = ReadLanguagePacksFromDisk();
            }

            // Any out-of-range index, which includes every index when no packs were found, yields
            // an empty string instead of an exception; SetCurrentLanguagePack relies on this to
            // stop early.
            if (index < 0 || index >= this._languages.Count)
            {
                return string.Empty;
            }

            return this._languages[index];
        }

        public void SetCurrentLanguagePackName(bool isAppLangPack, string languagePackName)
        {
            try
            {
                // For an application pack the configured app language is used as it is; otherwise
                // the first culture whose DisplayName equals languagePackName supplies the name.
                string language = isAppLangPack ? _appLanguage : CultureInfo.GetCultures(CultureTypes.AllCultures).First(c => c.DisplayName == languagePackName).Name;

                // Stores the pack form, e.g. nb-NO becomes nb_NO; with PredictionOptions, a change
                // notification is raised only when the value actually differs.
                this._predictionOptions.CurrentLanguagePack = language.GetLanguagePackFromLanguage();
                this._predictionOptions.IsApplicationLanguagePack = isAppLangPack;
            }
            catch (InvalidOperationException e)
            {
                // Reached when First finds no matching culture; the error is logged and the
                // options are left exactly as they were.
                Logger.Error(e);
            }
        }

        public void SetCurrentLanguagePack(int index)
        {
            // The list holds English names, and the lookup below matches them against EnglishName.
            var languagePackName = this.GetLanguageAt(index);

            // An empty name means the index was out of range, so nothing is changed.
            if (string.IsNullOrEmpty(languagePackName))
            {
                return;
            }

            try
            {
                string language = CultureInfo.GetCultures(CultureTypes.AllCultures).First(c => c.EnglishName == languagePackName).Name;

                this._predictionOptions.CurrentLanguagePack = language.GetLanguagePackFromLanguage();
                // The application-pack flag is set only when the chosen culture name equals the
                // app language exactly, e.g. nb-NO against nb-NO.
                this._predictionOptions.IsApplicationLanguagePack = language == _appLanguage;
            }
            catch (InvalidOperationException e)
            {
                Logger.Error(e);
            }
        }

        private List<string> ReadLanguagePacksFromDisk()
        {
            if (_languages != null)
            {
                return _languages;
            }

            // A null, empty or missing installation folder yields an empty list, and callers cache
            // that empty list.
            if (string.IsNullOrEmpty(this._languagePackInstallationFolder) || !_directoryWrapper.Exists(_languagePackInstallationFolder))
            {
                return new List<string>();
            }

            // Culture names are upper-cased with the invariant culture so that the case of folder
            // names does not matter when they are compared.
            var allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures).Select(c => c.Name.ToUpper(CultureInfo.InvariantCulture));

            // Example: a folder named nb_NO passes the two-letters-underscore-two-letters pattern,
            // becomes NB-NO, is found among the known cultures and is listed under its
            // EnglishName; a folder named en or en_US_x fails the pattern, and a well-shaped name
            // with no matching culture fails the culture check.
            return _directoryWrapper.GetDirectories(_languagePackInstallationFolder)
                        .Select(dir => new { directory = dir, folderName = Path.GetFileName(dir) })
                        .Where(c => Regex.IsMatch(c.folderName, "^[a-zA-Z]{2}_[a-zA-Z]{2}$"))
                        .Select(c => new { directory = c, culture = c.folderName.GetLanguageFromLanguagePack().ToUpper(CultureInfo.InvariantCulture) })
                        .Where(c => allCultures.Contains(c.culture))
                        .Select(c => CultureInfo.GetCultureInfo(c.culture).EnglishName)
                        .ToList();
        }
    }
}
