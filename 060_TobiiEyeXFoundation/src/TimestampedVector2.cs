/*
 * Pairs a Vector2 with a timestamp, adds a Vector2 alias for Data, and gives a Clone that builds a
 * new instance from the same vector and timestamp.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// POD class for <see cref="TimestampedData{Vector2}" /> to allow Io serialization.
    /// </summary>
    public class TimestampedVector2 : TimestampedData<Vector2>, ITimestampedVector2, ICloneable
    {
        public TimestampedVector2()
        {
        }

        public TimestampedVector2(Vector2 data, double timestamp)
        {
            Timestamp = timestamp;
            Data = data;
        }

        /// <summary>
        /// Copies the value and timestamp of any ITimestampedData&lt;Vector2&gt;; a null argument
        /// throws NullReferenceException.
        /// </summary>
        public TimestampedVector2(ITimestampedData<Vector2> data)
            : this(data.Data, data.Timestamp)
        {
        }

        public Vector2 Vector2
        {
            get { return Data; }
            set { Data = value; }
        }

        public object Clone()
        {
            return new TimestampedVector2(Data, Timestamp);
        }
    }
}
