/*
 * State path strings, currently the signal for prolonging the privacy screen snooze.
 */
namespace Tobii.EyeX.Interaction.Core
{
    public static class InternalStatePaths
    {
        public const string ProlongSnoozeSignal = "signal.privacy.prolongsnoozeprivacyscreen";
    }
}
