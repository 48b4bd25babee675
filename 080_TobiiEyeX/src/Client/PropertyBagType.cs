/*
 * Two values, starting at 1, that distinguish Object and Array property bags.
 */
namespace Tobii.EyeX.Client
{
    [System.CLSCompliant(true)]
    public enum PropertyBagType
    {
        Object = 1,
        Array = 2,
    }
}
