/*
 * Foveated privacy feature: the IFeature lifecycle plus asynchronous settings updates.
 */
using System;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Features
{
    public interface IFoveatedPrivacyFeature : IFeature, IDisposable, IAvailability
    {
        Task UpdateSettings(FoveatedPrivacyFeatureSettings settings);
    }
}
