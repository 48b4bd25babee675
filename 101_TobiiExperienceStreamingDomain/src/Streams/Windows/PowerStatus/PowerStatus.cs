/*
 * Plain data holder for a power source and a battery level, with no range check on the level.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Windows.PowerStatus
{
    public class PowerStatus
    {
        public PowerSource PowerSource { get; set; }
        public int BatteryLevel { get; set; }
    }
}
