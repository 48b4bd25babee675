/*
 * Snooze predicate fed by two inputs, Face ID status and aggregated presence data, each processed
 * asynchronously; it is disposable on top of the ISnoozePredicate contract.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;

namespace Tobii.Experience.Streaming.Domain.Snooze
{
    internal interface IHidAndFaceSnoozePredicate : ISnoozePredicate, IDisposable
    {
        Task Process(FaceIdStatus faceIdStatus);
        Task Process(AggregatedPresenceData aggregatedPresenceData);
    }
}
