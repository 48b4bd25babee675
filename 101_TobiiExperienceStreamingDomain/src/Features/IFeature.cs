/*
 * Base feature lifecycle: asynchronous Start and Stop, disposal and availability reporting.
 */
using System;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Features
{
    public interface IFeature : IDisposable, IAvailability
    {
        Task Start();

        Task Stop();
    }
}
