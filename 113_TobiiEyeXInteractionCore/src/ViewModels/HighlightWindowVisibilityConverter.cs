/*
 * Maps a count to visibility: 0 or any negative value gives Collapsed, 1 and above gives Visible,
 * and conversion always succeeds.
 */
using System.Windows;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    public class HighlightWindowVisibilityConverter : ValueConverter<int, Visibility>
    {
        protected override bool TryConvert(int value, out Visibility result)
        {
            result = value < 1 ? Visibility.Collapsed : Visibility.Visible;
            return true;
        }
    }
}
