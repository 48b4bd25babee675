/*
 * Stores a grid mask as column and row counts plus a byte array, and computes a cached
 * multiply-and-add checksum over all three.
 */
namespace Tobii.EyeX
{
    /// <summary>
    /// Interactor mask.
    /// </summary>
    /// <seealso cref="Tobii.EyeX.IMask" />
    public class Mask : IMask, IChecksummable
    {
        private bool _hasCachedChecksum;
        private int _cachedChecksum;
        private byte[] _data;

        public Mask(int columnCount, int rowCount, byte[] data)
        {
            // All three properties have private setters, so they are fixed after construction.
            Data = data;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        /// <summary>
        /// Number of columns in mask.
        /// </summary>
        public int ColumnCount { get; private set; }

        /// <summary>
        /// Number of rows in mask.
        /// </summary>
        public int RowCount { get; private set; }

        /// <summary>
        /// Data.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
            private set
            {
                _data = value;
                _hasCachedChecksum = false;
            }
        }

        int IChecksummable.GetChecksum()
        {
            if (_hasCachedChecksum)
            {
                return _cachedChecksum;
            }

            // Uses the same 391 seed and 23 multiplier as interactors. For example, a 2x1 mask
            // with data {3} gives 393, then 393*23+1 = 9040, then 9040*23+3 = 207923.
            _cachedChecksum = 391 + ColumnCount;
            _cachedChecksum = _cachedChecksum * 23 + RowCount;
            for (var i = 0; i < Data.Length; i++)
            {
                _cachedChecksum = _cachedChecksum * 23 + Data[i];
            }

            _hasCachedChecksum = true;
            return _cachedChecksum;
        }
    }
}
