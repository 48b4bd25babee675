/*
 * Bundle manufacturer values, with Default aliasing Generic so both equal zero.
 */
namespace Tobii.EyeX.Framework.States.Components
{
    public enum BundleManufacturer
    {
        Generic = 0,
        Moonshot = 1,
        Maverick = 2,
        Default = Generic
    }
}
