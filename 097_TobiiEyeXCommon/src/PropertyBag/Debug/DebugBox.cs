/*
 * Holds one object, set by the constructor and read-only afterwards.
 */
namespace Tobii.EyeX.Common.PropertyBag.Debug
{
    public class DebugBox
    {
        public DebugBox(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
