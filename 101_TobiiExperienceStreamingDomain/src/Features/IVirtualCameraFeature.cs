/*
 * Virtual camera feature: lifecycle, settings updates, and an event that carries whether the
 * virtual camera is active.
 */
using System;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Features
{
    public interface IVirtualCameraFeature : IFeature, IDisposable, IAvailability
    {
        Task UpdateSetting(VirtualCameraSettings settings);
        event EventHandler<bool> VirtualCameraActive;
    }
}
