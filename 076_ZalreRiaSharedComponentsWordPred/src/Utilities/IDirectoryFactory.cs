/*
 * Produces IDirectory instances; DirectoryWrapper asks it for a new one on every call.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Utilities
{
    public interface IDirectoryFactory
    {
        IDirectory Generate();
    }
}
