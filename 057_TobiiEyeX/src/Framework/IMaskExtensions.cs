/*
 * Reads one cell of a row-major byte mask from a point given in screen-normalized coordinates.
 */
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    public static class IMaskExtensions
    {
        //x and y are normalized relative to the whole screen
        public static byte GetData(this IMask self, double x, double y)
        {
            int index = GetIndex(self, x, y);
            return self.Data[index];
        }

        private static int GetIndex(IMask mask, double x, double y)
        {
            // Scaling by 0.99999 keeps 1.0 inside the grid: with 10 columns, x = 1.0 gives 9.9999,
            // so column 9.
            int column = (int)(x * 0.99999 * mask.ColumnCount);
            int row = (int)(y * 0.99999 * mask.RowCount);

            return row * mask.ColumnCount + column;
        }
    }
}
