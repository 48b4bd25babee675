/*
 * Two system kinds, with Desktop as the zero default value.
 */
namespace Tobii.EyeX.Framework.States.Components
{
    public enum SystemType
    {
        Desktop = 0,
        Mobile = 1
    }
}
