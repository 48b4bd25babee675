/*
 * Holds a screenshot's capture timestamp and file path, with value equality over both fields and
 * ordering by timestamp alone. The == and != operators go through object.Equals, which handles
 * nulls and then calls the Equals override. The relational operators and CompareTo look only at
 * Timestamp. So two screenshots with the same timestamp but different paths sort as equal yet are
 * not Equal.
 */
namespace Tobii.GazeViewer.Common.ScreenCapture
{
    using System;

    public class ScreenshotProperties : IComparable
    {
        public ScreenshotProperties(long timestamp, string path)
        {
            this.Timestamp = timestamp;
            this.Path = path;
        }

        public long Timestamp { get; set; }
        public string Path { get; set; }

        public static bool operator ==(ScreenshotProperties left, ScreenshotProperties right)
        {
            // object.Equals returns true when both are null and false when only one is; otherwise
            // it calls the Equals override below.
            return object.Equals(left, right);
        }

        public static bool operator !=(ScreenshotProperties left, ScreenshotProperties right)
        {
            return !object.Equals(left, right);
        }

        /// <summary>
        ///     Implementation of the less-than operator.
        /// </summary>
        /// <param name="left">Left object.</param>
        /// <param name="right">Right object.</param>
        /// <returns>Returns true if left timestamp is less than right timestamp; otherwise returns false.</returns>
        public static bool operator <(ScreenshotProperties left, ScreenshotProperties right)
        {
            // This uses the overloaded == above, so a null operand gives false instead of
            // throwing. Null is therefore neither less than nor greater than anything.
            if (left == null || right == null)
            {
                return false;
            }
            return left.Timestamp < right.Timestamp;
        }

        /// <summary>
        ///     Implementation of greater-than operator.
        /// </summary>
        /// <param name="left">Left object.</param>
        /// <param name="right">Right object.</param>
        /// <returns>Returns true if left timestamp is greater than right timestamp; otherwise returns false.</returns>
        public static bool operator >(ScreenshotProperties left, ScreenshotProperties right)
        {
            if (left == null || right == null)
            {
                return false;
            }
            return left.Timestamp > right.Timestamp;
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                // Any instance sorts after null, as the IComparable convention expects.
                return 1;
            }

            var otherScreenshot = obj as ScreenshotProperties;
            if (otherScreenshot != null)
            {
                return this.Timestamp.CompareTo(otherScreenshot.Timestamp);
            }
            throw new ArgumentException("Object is not a ScreenshotProperties");
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Both fields that Equals compares are mixed in here. unchecked lets the multiply
                // by 397 wrap around instead of throwing, and a null Path contributes 0.
                return (this.Timestamp.GetHashCode() * 397) ^ (this.Path != null ? this.Path.GetHashCode() : 0);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact runtime types must match, so a derived instance never equals a base
            // instance even when the fields agree.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return this.Equals((ScreenshotProperties)obj);
        }

        protected bool Equals(ScreenshotProperties other)
        {
            // other is not null-checked here, so callers must pass a non-null value; the public
            // override ensures that before calling.
            return this.Timestamp == other.Timestamp && string.Equals(this.Path, other.Path);
        }
    }
}
