namespace Tobii.EyeX.Common.PropertyBag
{
    /// <summary>
    /// Type codes of the binary property bag format (the client library's codes, and UnsignedLong).
    /// </summary>
    internal enum PropertyValueType
    {
        Empty = 1,
        Object = 2,
        Integer = 3,
        Real = 4,
        String = 5,
        Blob = 6,
        UnsignedLong = 7,
    }
}
