/*
 * Maps stream subscription changes to the fixed statistics key strings the plugin records. Each
 * stream has a subscribe and an unsubscribe constant, and StreamToStatisticsKey chooses one by
 * stream and direction. The connect, disconnect and external statistics keys are used directly by
 * the plugin.
 */
using System;

namespace Tobii.StreamEngine.Plugin {

    /// <summary>
    /// Holds only constants and one pure lookup, so there is no state to manage or reset.
    /// </summary>
    public static class StreamEngineStatisticsKeys
    {
        /// <summary>
        /// Sent once per application name, when its first instance connects and when its last
        /// instance disconnects.
        /// </summary>
        public const string ClientConnected = "streamengine.usages.client.connected";
        public const string ClientDisconnected = "streamengine.usages.client.disconnected";
        /// <summary>
        /// Keys share one prefix, then the stream's name, then a subscribe or unsubscribe suffix.
        /// As compile-time constants they are copied into code that references them, so a changed
        /// value takes effect only after dependent code is rebuilt.
        /// </summary>
        public const string SubscribedHeadpose = "streamengine.usages.client.headpose.subscribe";
        public const string UnsubscribedHeadpose = "streamengine.usages.client.headpose.unsubscribe";
        public const string SubscribedGazePoint = "streamengine.usages.client.gazepoint.subscribe";
        public const string UnsubscribedGazePoint = "streamengine.usages.client.gazepoint.unsubscribe";
        public const string SubscribedGazePointNormalized = "streamengine.usages.client.gazepointnormalized.subscribe";
        public const string UnsubscribedGazePointNormalized = "streamengine.usages.client.gazepointnormalized.unsubscribe";
        public const string SubscribedGazeOrigin = "streamengine.usages.client.gazeorigin.subscribe";
        public const string UnsubscribedGazeOrigin = "streamengine.usages.client.gazeorigin.unsubscribe";
        public const string SubscribedGazeOriginNormalized = "streamengine.usages.client.gazeoriginnormalized.subscribe";
        public const string UnsubscribedGazeOriginNormalized = "streamengine.usages.client.gazeoriginnormalized.unsubscribe";
        public const string SubscribedGazeData = "streamengine.usages.client.gazedata.subscribe";
        public const string UnsubscribedGazeData = "streamengine.usages.client.gazedata.unsubscribe";
        public const string SubscribedGazeFoveated = "streamengine.usages.client.gazefoveated.subscribe";
        public const string UnsubscribedGazeFoveated = "streamengine.usages.client.gazefoveated.unsubscribe";
        public const string SubscribedGazeRaw = "streamengine.usages.client.gazeraw.subscribe";
        public const string UnsubscribedGazeRaw  = "streamengine.usages.client.gazeraw.unsubscribe";
        public const string SubscribedPresence = "streamengine.usages.client.presence.subscribe";
        public const string UnsubscribedPresence = "streamengine.usages.client.presence.unsubscribe";
        public const string SubscribedImage = "streamengine.usages.client.image.subscribe";
        public const string UnsubscribedImage = "streamengine.usages.client.image.unsubscribe";
        public const string SubscribedCleanIr = "streamengine.usages.client.cleanir.subscribe";
        public const string UnsubscribedCleanIr = "streamengine.usages.client.cleanir.unsubscribe";
        public const string SubscribedWearable = "streamengine.usages.client.wearable.subscribe";
        public const string UnsubscribedWearable = "streamengine.usages.client.wearable.unsubscribe";
        public const string SubscribedDiagnosticsImage = "streamengine.usages.client.diagnostics.subscribe";
        public const string UnsubscribedDiagnosticsImage = "streamengine.usages.client.diagnostics.unsubscribe";
        public const string SubscribedDigitalSyncport = "streamengine.usages.client.digitalsyncport.subscribe";
        public const string UnsubscribedDigitalSyncport = "streamengine.usages.client.digitalsyncpor.unsubscribe";
        /// <summary>
        /// Recorded together with a key and value supplied by the client, rather than being derived
        /// from a stream.
        /// </summary>
        public const string ExternalStatistics = "streamengine.usages.client.externalstatistics";

        /// <summary>
        /// Returns the subscribe key when started is true and the unsubscribe key otherwise. For
        /// example, (HeadPose, true) yields the headpose subscribe key and (Image, false) the image
        /// unsubscribe key. Unknown, and any value without a case below, returns an empty string
        /// rather than throwing, so a newly added stream value yields "" until it gets a case here.
        /// </summary>
        public static String StreamToStatisticsKey(StreamEngineServiceCore.Stream stream, bool started)
        {
            switch (stream)
            {
                case StreamEngineServiceCore.Stream.GazePoint:
                    return started ? SubscribedGazePoint : UnsubscribedGazePoint;
                case StreamEngineServiceCore.Stream.GazeOrigin:
                    return started ? SubscribedGazeOrigin : UnsubscribedGazeOrigin;
                case StreamEngineServiceCore.Stream.GazeOriginNormalized:
                    return started ? SubscribedGazeOriginNormalized : UnsubscribedGazeOriginNormalized;
                case StreamEngineServiceCore.Stream.GazeData:
                    return started ? SubscribedGazeData : UnsubscribedGazeData;
                case StreamEngineServiceCore.Stream.GazeFoveated:
                    return started ? SubscribedGazeFoveated : UnsubscribedGazeFoveated;
                case StreamEngineServiceCore.Stream.GazeRaw:
                    return started ? SubscribedGazeRaw : UnsubscribedGazeRaw;
                case StreamEngineServiceCore.Stream.Presence:
                    return started ? SubscribedPresence : UnsubscribedPresence;
                case StreamEngineServiceCore.Stream.Image:
                    return started ? SubscribedImage : UnsubscribedImage;
                case StreamEngineServiceCore.Stream.CleanIr:
                    return started ? SubscribedCleanIr : UnsubscribedCleanIr;
                case StreamEngineServiceCore.Stream.Wearable:
                    return started ? SubscribedWearable : UnsubscribedWearable;
                case StreamEngineServiceCore.Stream.DiagnosticsImage:
                    return started ? SubscribedDiagnosticsImage : UnsubscribedDiagnosticsImage;
                case StreamEngineServiceCore.Stream.DigitalSyncport:
                    return started ? SubscribedDigitalSyncport : UnsubscribedDigitalSyncport;
                case StreamEngineServiceCore.Stream.HeadPose:
                    return started ? SubscribedHeadpose : UnsubscribedHeadpose;
                // An empty string rather than null, so callers can pass the result on without a
                // null check.
                case StreamEngineServiceCore.Stream.Unknown:
                default:
                    return "";
            }
        }
    }
}
