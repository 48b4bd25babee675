/*
 * Fans entries out to two backends. DoubleFilter records to both, and LeftRightFilter sends an
 * entry to exactly one.
 */
using System;
using System.Linq;
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    public class DoubleFilter : BaseFilter
    {
        protected readonly IStatistics Left;
        protected readonly IStatistics Right;

        /// <summary>
        /// Base is given left, so Manager comes from the left backend.
        /// </summary>
        public DoubleFilter(IStatistics left, IStatistics right)
            : base(left)
        {
            Left = left;
            Right = right;
        }

        public override void Record(Entry entry)
        {
            Left.Record(entry);
            Right.Record(entry);
        }

        /// <summary>
        /// Disposing closes both backends, left first.
        /// </summary>
        protected override void Dispose(bool x)
        {
            Left.Dispose();
            Right.Dispose();
        }
    }

    /// <summary>
    /// Interpets entries based on ID to select the backend to record to (left/right)
    /// </summary>
    public class LeftRightFilter : DoubleFilter
    {
        private readonly string[] _rightIDs;

        public LeftRightFilter(IStatistics left, IStatistics right, string[] rightIDs)
            : base(left, right)
        {
            _rightIDs = rightIDs;
        }

        /// <summary>
        /// IDs in rightIDs go only to Right and all others go to Left; rightIDs must not be null.
        /// </summary>
        public override void Record(Entry entry)
        {
            if (_rightIDs.Contains(entry.ID))
            {
                Right.Record(entry);
            }
            else
            {
                Left.Record(entry);
            }
        }

    }
}
