/*
 * Wraps a mutable long tick value with value-based equality, null-tolerant ordering and arithmetic
 * that changes the instance in place.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public class Timestamp
    {
        public long Value { get; set; }

        /// <summary>
        /// The hash comes only from Value, so equal timestamps hash alike, but changing Value on a
        /// stored key changes its hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is Timestamp))
            {
                return false;
            }

            return Value.Equals(((Timestamp)obj).Value);
        }

        /// <summary>
        /// Two nulls are equal and exactly one null is unequal; otherwise the Value fields are
        /// compared through Equals.
        /// </summary>
        public static bool operator ==(Timestamp one, Timestamp two) 
	    { 
            if (ReferenceEquals(one, null) && ReferenceEquals(two, null))
            {
                return true;
            }

            if (ReferenceEquals(one, null) != ReferenceEquals(two, null))
            {
                return false;
            }

		    return one.Equals(two);
        }

        public static bool operator !=(Timestamp one, Timestamp two) 
	    { 
		    return !(one == two);
	    }

        /// <summary>
        /// A null operand makes every ordering operator return false, so with b null both a &lt; b
        /// and a &gt;= b are false.
        /// </summary>
        public static bool operator > (Timestamp one, Timestamp two) 
        { 
            if (one == null || two == null)
            {
                return false;
            }

            return one.Value > two.Value; 
        } 
        public static bool operator < (Timestamp one, Timestamp two) 
        { 
            if (one == null || two == null)
            {
                return false;
            }

            return one.Value < two.Value; 
        }
	    public static bool operator >=(Timestamp one, Timestamp two) 
	    { 
            if (one == null || two == null)
            {
                return false;
            }

            return one.Value >= two.Value;
	    }
        public static bool operator <=(Timestamp one, Timestamp two)
        {
            if (one == null || two == null)
            {
                return false;
            }

            return one.Value <= two.Value;
        }

        /// <summary>
        /// Adds to Value in place and returns the same instance, so after t2 = t1 + 5 with t1 at
        /// 100, both t1 and t2 read 105. A null input yields null.
        /// </summary>
        public static Timestamp operator + (Timestamp ts, long interval) 
	    { 
		    if (ts == null)
		    {
			    return null;
		    }
            ts.Value += interval;
            return ts;
	    }

        /// <summary>
        /// Negates the interval and reuses +, so it also mutates ts and passes null through.
        /// </summary>
        public static Timestamp operator -(Timestamp ts, long interval) 
        {
            return ts + (-interval);
        }
    }
}
