/*
 * Maps a count to visibility: zero or below collapses the highlight window, and one or more shows
 * it.
 */
namespace Tobii.EyeX.Interaction.Core.ViewModels
{
  using System.Windows;

  public class HighlightWindowVisibilityConverter : Tobii.EyeX.Interaction.TemporaryCommon.ValueConverter<int, Visibility>
  {
    protected override bool TryConvert(int value, out Visibility result)
    {
      result = value < 1 ? Visibility.Collapsed : Visibility.Visible;

      return true;
    }
  }
}
