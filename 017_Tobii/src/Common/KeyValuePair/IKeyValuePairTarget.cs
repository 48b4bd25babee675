/*
 * Declares a sink that collects entries, each a string key with an object value.
 */
namespace Tobii.Common.KeyValuePair
{
    public interface IKeyValuePairTarget
    {
        void Add(string key, object value);
    }
}
