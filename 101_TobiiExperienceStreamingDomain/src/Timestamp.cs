/*
 * Wraps a mutable long value with value equality and comparison operators. All four ordering
 * operators return false when either side is null. + and - change the left operand in place and
 * return that same instance.
 */
namespace Tobii.Experience.Streaming.Domain
{
    public class Timestamp
    {
        public static Timestamp Zero { get; } = new Timestamp
        {
            Value = 0
        };

        public long Value { get; set; }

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

            // obj is known to be a Timestamp here, so Value is compared against a non-null long.
            return Value.Equals((obj as Timestamp)?.Value);
        }

        public static bool operator !=(Timestamp one, Timestamp two) => !(one == two);

        public static bool operator ==(Timestamp one, Timestamp two)
        {
            if (one is null && two is null)
            {
                return true;
            }

            if ((one is null) != (two is null))
            {
                return false;
            }

            // Both sides are non-null at this point, so Equals compares Values.
            return one.Equals(two);
        }

        public static bool operator >(Timestamp one, Timestamp two)
        {
            // Because of the null rule, ts > null and ts <= null are both false, so !(a > b) does
            // not imply a <= b when either side is null.
            if (one == null || two == null) return false;

            return one.Value > two.Value;
        }

        public static bool operator <(Timestamp one, Timestamp two)
        {
            if (one == null || two == null) return false;

            return one.Value < two.Value;
        }

        public static bool operator >=(Timestamp one, Timestamp two)
        {
            if (one == null || two == null) return false;

            return one.Value >= two.Value;
        }

        public static bool operator <=(Timestamp one, Timestamp two)
        {
            if (one == null || two == null) return false;

            return one.Value <= two.Value;
        }

        /// <summary>
        /// Mutates the operand: for t with Value 10, t + 5 sets t.Value to 15 and returns t, so
        /// every other reference to t also sees 15.
        /// </summary>
        public static Timestamp operator +(Timestamp ts, long interval)
        {
            if (ts == null)
            {
                return null;
            }

            ts.Value += interval;
            return ts;
        }

        public static Timestamp operator -(Timestamp ts, long interval)
        {
            // Negates the interval and reuses +, so subtraction also mutates in place; a null
            // operand gives null.
            return ts + (-interval);
        }
    }
}
