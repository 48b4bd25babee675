/*
 * Anything that carries a double-valued timestamp that can be read and set.
 */
namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
    public interface ITimestampedData
    {
        double Timestamp { get; set; }
    }
}
