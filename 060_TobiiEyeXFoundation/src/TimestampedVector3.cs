/*
 * Pairs a Vector3 with a timestamp, adds a Vector3 alias for Data, and gives a Clone that returns
 * a new instance holding the same vector and timestamp.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// POD class for <see cref="TimestampedData{Vector3}" /> to allow Io serialization.
    /// </summary>
    public class TimestampedVector3 : TimestampedData<Vector3>, ITimestampedVector3, ICloneable
    {
        public TimestampedVector3()
        {
        }

        public TimestampedVector3(Vector3 data, double timestamp)
        {
            Data = data;
            Timestamp = timestamp;
        }

        /// <summary>
        /// Copies the value and timestamp of any ITimestampedData&lt;Vector3&gt;; a null argument
        /// throws NullReferenceException.
        /// </summary>
        public TimestampedVector3(ITimestampedData<Vector3> data)
            : this(data.Data, data.Timestamp)
        {
        }

        public Vector3 Vector3
        {
            get { return Data; }
            set { Data = value; }
        }

        public object Clone()
        {
            return new TimestampedVector3(Data, Timestamp);
        }
    }
}
