/*
 * String keys for recorded events, written as dotted lowercase paths whose first segment names the
 * source: screen, mouse, gaze, eyes, interactors or feedback. As const fields, their values are
 * compiled into each caller, so a changed value only reaches assemblies rebuilt against it.
 */
namespace Tobii.EyeX.Interaction.Core.Statistics
{
    public static class EventRecorderKey
    {
        public const string ScreenTracked = "screen.tracked";
        public const string MouseMove = "mouse.move";
        public const string MouseDown = "mouse.down";
        public const string MouseUp = "mouse.up";
        public const string GazeLightlyFiltered = "gaze.filtered.lightly";
        public const string GazeFixationSensitive = "gaze.fixation.sensitive";
        public const string EyesPosition = "eyes.position";
        public const string InteractorsFocused = "interactors.focused";
        public const string FeedbackGood = "feedback.good";
        public const string FeedbackBad = "feedback.bad";
    }
}
