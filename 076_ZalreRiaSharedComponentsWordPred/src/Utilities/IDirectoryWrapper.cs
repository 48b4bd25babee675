/*
 * Directory access used by LanguagePackHandler, whose backing factory SetupFactory replaces and
 * Reset restores.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Utilities
{
    public interface IDirectoryWrapper
    {
        bool Exists(string path);

        string[] GetFiles(string path);

        string[] GetDirectories(string path);

        void CreateDirectory(string path);

        void Reset();

        void SetupFactory(IDirectoryFactory directoryFactory);
    }
}
