/*
 * Grid placement given by a starting row and column and the number of rows and columns spanned.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout.Grid
{
    public interface IGridElement
    {
        int Row { get; set; }

        int Column { get; set; }

        int RowSpan { get; set; }

        int ColumnSpan { get; set; }
    }
}
