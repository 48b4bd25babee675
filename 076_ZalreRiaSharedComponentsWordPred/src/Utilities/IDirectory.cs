/*
 * Minimal directory operations that DefaultIDirectory maps onto System.IO.Directory.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Utilities
{
    public interface IDirectory
    {
        bool Exists(string path);

        void CreateDirectory(string path);

        string[] GetFiles(string path);

        string[] GetDirectories(string path);
    }
}
