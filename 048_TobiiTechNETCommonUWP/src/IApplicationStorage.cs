/*
 * Declares a keyed store for typed values, with try-read, write and remove.
 */
namespace Tobii.Tech.NETCommon.UWP
{
    public interface IApplicationStorage
    {
        bool TryGet<T>(string key, out T value);
        void Set<T>(string key, T value);
        void Remove(string key);
    }
}
