/*
 * Gives the latest filtered eye position, plain or timestamped, and toggles whether the filter may
 * alternate eyes.
 */
namespace Tobii.EyeX.Interaction.Core.Gaze
{
  using Tobii.Tech.NETCommon.Mathematics;
  using EyeX.Foundation;

  public interface IEyePositionFilter
  {
    Vector3 LatestFiltered();
    TimestampedVector3 LatestFilteredTimestamped();
    void SetAlternationOfEye(bool allowAlternatingEye);
  }
}
