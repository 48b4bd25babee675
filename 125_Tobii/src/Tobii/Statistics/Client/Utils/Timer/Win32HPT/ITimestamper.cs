/*
 * Defines a timestamper that returns a timestamp in milliseconds or wraps data together with a
 * timestamp.
 */
namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
  public interface ITimestamper
  {
    double GetTimestampMs();
    ITimestampedData<T> Timestamp<T>(T data);
  }
}
