/*
 * Extends the public feature API by adding the foveated privacy feature.
 */
#nullable enable
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.Experience.Streaming.Api
{
    public interface IInternalFeatureApi : IFeatureApi
    {
        IFoveatedPrivacyFeature FoveatedPrivacyFeature { get; }
    }
}
