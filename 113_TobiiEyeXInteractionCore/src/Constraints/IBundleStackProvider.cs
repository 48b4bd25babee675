/*
 * Supplies the current bundle stack number that bundle-stack constraints compare against.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
  public interface IBundleStackProvider
  {
    int CurrentBundleStack { get; }
  }
}
