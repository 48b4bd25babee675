/*
 * Immutable snapshot of one display attention state: the head direction, the screen attended to
 * (null when none), the tracked screen and when the snapshot was taken. The two shorter
 * constructors build the invalid state used when attention is cleared. That state has
 * HeadDirection.Invalid, no attention screen and a default tracked screen, and the parameterless
 * form also uses a zero timestamp.
 */
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public sealed class DisplayAttentionData
    {
        public DisplayAttentionData() : this(MonotonicTimestamp.FromTicks(0))
        {
        }

        public DisplayAttentionData(MonotonicTimestamp timestamp) : 
            this(HeadDirection.Invalid, null, default(ScreenInformation), timestamp)
        {
        }

        public DisplayAttentionData(HeadDirection headDirection, ScreenInformation? attentionScreen,
            ScreenInformation trackedScreen, MonotonicTimestamp timestamp)
        {
            HeadDirection = headDirection;
            AttentionScreen = attentionScreen;
            TrackedScreen = trackedScreen;
            Timestamp = timestamp;
            // True only when an attention screen exists, its DeviceName is not null, and that name
            // equals the tracked screen's name under string Equals.
            AttentionScreenIsTrackedScreen = attentionScreen?.DeviceName != null &&
                                             attentionScreen.Value.DeviceName.Equals(trackedScreen.DeviceName);
        }

        public MonotonicTimestamp Timestamp { get; }

        public HeadDirection HeadDirection { get; }

        public ScreenInformation TrackedScreen { get; }

        public ScreenInformation? AttentionScreen { get; }

        public bool AttentionScreenIsTrackedScreen { get; }

        public override string ToString()
        {
            string attentionScreenStr = AttentionScreen?.DeviceName ?? "null";
            string retVal = $"{nameof(DisplayAttentionData)}{{Direction: {HeadDirection}, " +
                            $"AttentionScreen: {attentionScreenStr}, TrackedScreen: {TrackedScreen.DeviceName}, " +
                            $"Timestamp: {Timestamp.RawTicks}}}";
            return retVal;
        }
    }
}
