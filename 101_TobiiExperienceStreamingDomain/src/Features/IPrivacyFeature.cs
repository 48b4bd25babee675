/*
 * Privacy blur feature: the IFeature lifecycle, a blur completion event, settings updates, and
 * Snooze for a given duration.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Actions;

namespace Tobii.Experience.Streaming.Domain.Features
{
    public interface IPrivacyFeature : IFeature, IDisposable, IAvailability
    {
        event EventHandler<BlurChangeEventArgs> BlurChangeFinished;

        Task UpdateSetting(PrivacyFeatureSettings settings);
        Task Snooze(TimeSpan snoozeDuration);
    }
}
