/*
 * Converts whole seconds to milliseconds by multiplying by 1000; 3 gives 3000.
 */
namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class TimeExtensions
    {
        private const int MillisecondsInSeconds = 1000;

        public static int SecondsToMilliseconds(this int timeInSeconds)
        {
            return timeInSeconds * MillisecondsInSeconds;
        }
    }
}
