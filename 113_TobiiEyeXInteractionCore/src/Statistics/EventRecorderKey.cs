/*
 * Keys under which the event recorder files events. They are written as lowercase dotted paths
 * grouped by source: screen, mouse, gaze, eyes, interactors, touchpad and feedback.
 */
namespace Tobii.EyeX.Interaction.Core.Statistics
{
    public static class EventRecorderKey
    {
        /// <summary>
        /// Being const, these values are copied into calling assemblies at build time, so changing
        /// one requires rebuilding those assemblies.
        /// </summary>
        public const string ScreenTracked = "screen.tracked";
        public const string MouseMove = "mouse.move";
        public const string MouseDown = "mouse.down";
        public const string MouseUp = "mouse.up";
        public const string GazeLightlyFiltered = "gaze.filtered.lightly";
        public const string GazeFixationSensitive = "gaze.fixation.sensitive";
        public const string EyesPosition = "eyes.position";
        public const string InteractorsFocused = "interactors.focused";
        public const string TouchpadSynapticsState = "touchpad.synaptics.state";
        public const string TouchpadSynapticsTouchClickAwake = "touchpad.synaptics.touchclick.awake";
        public const string TouchpadSynapticsTouchClickActivate = "touchpad.synaptics.touchclick.activate";
        public const string TouchpadPtpDriverEvent = "touchpad.ptpdriver.event";
        public const string FeedbackGood = "feedback.good";
        public const string FeedbackBad = "feedback.bad";
    }
}
