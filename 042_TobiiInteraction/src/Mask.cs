namespace Tobii.Interaction
{
    /// <summary>
    /// Represents a mask of an area.
    /// </summary>
    public class Mask : IMask
    {
        #region Fields

        private bool _hasCachedChecksum;
        private int _cachedChecksum;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Mask"/> class.
        /// </summary>
        /// <param name="columnCount">The number of columns.</param>
        /// <param name="rowCount">The number of rows.</param>
        /// <param name="data">The data.</param>
        public Mask(int columnCount, int rowCount, byte[] data)
        {
            Data = data;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets the number of columns.
        /// </summary>
        /// <value>The number of columns.</value>
        public int ColumnCount { get; private set; }

        /// <summary>
        /// Gets the number of rows.
        /// </summary>
        /// <value>The number of rows.</value>
        public int RowCount { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data
        {
            get { return _data; }
            private set
            {
                _data = value;
                // A new array clears the cached checksum. Changing the bytes inside the same array
                // does not clear it, so a stale checksum would be returned.
                _hasCachedChecksum = false;
            }
        }

        int IChecksummable.GetChecksum()
        {
            if (_hasCachedChecksum)
            {
                return _cachedChecksum;
            }

            // This is a multiply-and-add hash that can overflow and wrap in unchecked arithmetic.
            // Example: a 2x1 mask with bytes {5} gives (391+2)*23+1 = 9040, then 9040*23+5 =
            // 207925.
            _cachedChecksum = 391 + ColumnCount;
            _cachedChecksum = (_cachedChecksum * 23) + RowCount;

            // A null Data throws here.
            foreach (var value in Data)
            {
                _cachedChecksum = (_cachedChecksum * 23) + value;
            }

            _hasCachedChecksum = true;
            return _cachedChecksum;
        }

        private byte[] _data;

        #endregion
    }
}
