/*
 * Declares a source that writes its data into a caller-supplied key/value target.
 */
namespace Tobii.Common.KeyValuePair
{
    public interface IKeyValuePairSource
    {
        void PopulateKeyValuePairTarget(IKeyValuePairTarget target);
    }
}
