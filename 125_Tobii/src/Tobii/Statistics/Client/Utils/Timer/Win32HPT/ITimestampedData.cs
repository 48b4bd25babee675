/*
 * Defines data carrying a settable double timestamp, plus a generic form that adds a typed Data
 * value.
 */
namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
  public interface ITimestampedData
  {
    double Timestamp { get; set; }
  }

  public interface ITimestampedData<T> : ITimestampedData
  {
    T Data { get; set; }
  }
}
