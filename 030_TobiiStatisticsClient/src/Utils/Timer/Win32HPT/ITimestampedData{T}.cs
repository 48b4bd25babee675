/*
 * Timestamped wrapper that also carries a typed data payload.
 */
namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
    public interface ITimestampedData<T>: ITimestampedData
    {
        T Data { get; set; } 
    }
}
