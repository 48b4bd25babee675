/*
 * Virtual camera control: connect and disconnect, push YUV frames by pointer and length, subscribe
 * and unsubscribe, update the configuration, and create or remove the camera. Started, Connected
 * and Available flags and an async state event report its state.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    public interface IVCamInterfaceManager
    {
        event AsyncEventHandler<bool> VCamStateChanged;
        bool Started { get; }
        bool Connected { get;  }
        bool Available { get; }

        Task<bool> Connect();
        void Disconnect();
        void SetYUVBuffer(IntPtr data, int length);

        void Subscribe();
        void Unsubscribe();

        Task UpdateConfiguration();

        Task CreateVirtualCamera();

        Task RemoveVirtualCamera();
    }
}
