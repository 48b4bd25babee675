/*
 * Raises NewSlowFixation with fixation data when a slow fixation is reported.
 */
namespace Tobii.EyeX.Interaction.Core.Gaze
{
  using EyeX.Client;
  using System;

  public interface ISlowFixationManager
  {
    event Action<FixationDataEventParams> NewSlowFixation;
  }
}
