using System;
using System.Diagnostics.CodeAnalysis;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Timing;

#nullable enable

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    /// <summary>
    /// Data type that holds information about detected screen attention, either where the user is looking or which screen the head is directed to depending on which stream the data is published on.
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [SuppressMessage("ReSharper", "UsingStatementResourceInitialization")]
    public sealed class DisplayAttentionData
    {
        /// <summary>
        /// Timestamp zero with invalid direction and no attention screen, as the off-screen
        /// default.
        /// </summary>
        public DisplayAttentionData()
            : this(MonotonicTimestamp.FromTicks(0))
        { }

        /// <summary>
        /// Off-screen state at a given time: invalid direction, no attention screen, default
        /// tracked screen.
        /// </summary>
        public DisplayAttentionData(MonotonicTimestamp timestamp)
            : this(Direction.HeadDirection.Invalid, null, default, timestamp)
        { }

        public DisplayAttentionData(HeadDirection headDirection, ScreenInformation? attentionScreen, ScreenInformation trackedScreen, MonotonicTimestamp timestamp)
        {
            HeadDirection = headDirection;
            AttentionScreen = attentionScreen;
            TrackedScreen = trackedScreen;
            Timestamp = timestamp;
            // False when there is no attention screen or it has no device name; device names are
            // compared with default string equality.
            AttentionScreenIsTrackedScreen = attentionScreen?.DeviceName != null && attentionScreen.Value.DeviceName.Equals(trackedScreen.DeviceName);
        }

        public MonotonicTimestamp Timestamp { get; }
        public HeadDirection HeadDirection { get; }

        /// <summary>
        /// The currently tracked screen.
        /// </summary>
        public ScreenInformation TrackedScreen { get; }

        /// <summary>
        /// This property contains more or less accurate (depending on the used algorithm and transition state) guess of the
        /// screen the user is looking at. Can be the tracked screen and can be a screen in any of the
        /// 9 directions (see <see cref="HeadDirection"/>.
        /// </summary>
        public ScreenInformation? AttentionScreen { get; }

        /// <summary>
        /// Indicates if the <see cref="TrackedScreen"/> is the same as the <see cref="AttentionScreen"/>
        /// </summary>
        public bool AttentionScreenIsTrackedScreen { get; }

        public override string ToString()
        {
            var attentionDevice = AttentionScreen?.DeviceName ?? "null";
            return $"{nameof(DisplayAttentionData)}{{Direction: {HeadDirection}, " +
                   $"AttentionScreen: {attentionDevice}, " +
                   $"TrackedScreen: {TrackedScreen.DeviceName}, " +
                   $"Timestamp: {Timestamp.RawTicks}}}";
        }
    }
}
