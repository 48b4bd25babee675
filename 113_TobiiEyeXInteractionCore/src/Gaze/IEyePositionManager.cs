/*
 * Publishes timestamped eye positions, says whether the left eye has more history, and toggles eye
 * alternation.
 */
namespace Tobii.EyeX.Interaction.Core.Gaze
{
  using EyeX.Framework;
  using System;

  public interface IEyePositionManager
  {
    event EventHandler<TimestampedEyePosition> NewEyePosition;
    bool HasTheLeftEyeMoreHistoricalData();
    void AllowAlternatingEye(bool value);
  }
}
