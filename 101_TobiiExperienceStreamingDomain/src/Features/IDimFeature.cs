/*
 * Dim feature contract: IFeature lifecycle, completion events that mirror those of IScreenDimmer,
 * and async updates through DimFeatureSettings.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Actions;

namespace Tobii.Experience.Streaming.Domain.Features
{
    public interface IDimFeature : IFeature, IDisposable, IAvailability
    {
        event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;
        event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;
        Task UpdateSetting(DimFeatureSettings settings);
    }
}
