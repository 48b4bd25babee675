/*
 * Abstraction whose one member resolves styles.
 */
namespace Tobii.Configuration.Common.ResourceHandling
{
    public interface IResourceDictionaryMgr
    {
        void ResolveStyles(); 
    }
}
