/*
 * Defines a lookup that returns a string value for a given hardware information key.
 */
namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface IHardwareInformation
  {
    string Detect(HardwareInformationKey key);
  }
}
