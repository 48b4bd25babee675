/*
 * Tags the kind of a property value, numbered from 1 with Empty first.
 */
namespace Tobii.EyeX.Client
{
    [System.CLSCompliant(true)]
    public enum PropertyValueType
    {
        Empty = 1,
        Object = 2,
        Integer = 3,
        Real = 4,
        String = 5,
        Blob = 6,
    }
}
