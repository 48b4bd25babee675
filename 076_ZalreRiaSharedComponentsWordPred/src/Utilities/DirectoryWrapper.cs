/*
 * Routes directory calls through a replaceable factory: each call asks the current factory for a
 * fresh IDirectory and delegates to it. By default the factory produces an adapter over
 * System.IO.Directory. SetupFactory swaps in another factory and Reset restores the default.
 */
using System.IO;

namespace ZalreRia.SharedComponents.WordPrediction.Utilities
{
    public class DirectoryWrapper : IDirectoryWrapper
    {
        /// <summary>
        /// Holds only the instance from the most recent call; each method overwrites it before use.
        /// </summary>
        private IDirectory _directory;
        private IDirectoryFactory _factory;

        public DirectoryWrapper()
        {
            this._factory = new DefaultDirectoryFactory();
        }

        public bool Exists(string path)
        {
            // Because a new IDirectory is made on every call, a factory set by SetupFactory takes
            // effect on the next call.
            this._directory = this._factory.Generate();
            return this._directory.Exists(path);
        }

        public string[] GetFiles(string path)
        {
            this._directory = this._factory.Generate();
            return this._directory.GetFiles(path);
        }

        public string[] GetDirectories(string path)
        {
            this._directory = this._factory.Generate();
            return this._directory.GetDirectories(path);
        }

        public void CreateDirectory(string path)
        {
            this._directory = this._factory.Generate();
            this._directory.CreateDirectory(path);
        }

        public void Reset()
        {
            this._factory = new DefaultDirectoryFactory();
        }

        public void SetupFactory(IDirectoryFactory directoryFactory)
        {
            this._factory = directoryFactory;
        }

        private class DefaultDirectoryFactory : IDirectoryFactory
        {
            public IDirectory Generate()
            {
                return new DefaultIDirectory();
            }
        }

        private class DefaultIDirectory : IDirectory
        {
            public bool Exists(string path)
            {
                // Directory.Exists returns false rather than throwing for null, empty or
                // inaccessible paths.
                return Directory.Exists(path);
            }

            public void CreateDirectory(string path)
            {
                Directory.CreateDirectory(path);
            }

            public string[] GetFiles(string path)
            {
                return Directory.GetFiles(path);
            }

            public string[] GetDirectories(string path)
            {
                // Returns the full paths of the immediate subfolders and throws if the path does
                // not exist; LanguagePackHandler checks Exists first.
                return Directory.GetDirectories(path);
            }
        }
    }
}
