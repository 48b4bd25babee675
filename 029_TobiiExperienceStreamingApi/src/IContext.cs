/*
 * Exposes, as a read-only property, the feature API that a context built.
 */
#nullable enable
namespace Tobii.Experience.Streaming.Api
{
    public interface IContext
    {
        IFeatureApi Api { get; }
    }
}
