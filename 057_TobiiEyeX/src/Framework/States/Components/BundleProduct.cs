/*
 * Bundle product values; Default aliases Generic (0) and GameBundle2012 aliases Gaming (1).
 */
namespace Tobii.EyeX.Framework.States.Components
{
    public enum BundleProduct
    {
        Generic = 0,
        Gaming = 1,
        Default = Generic,
        GameBundle2012 = Gaming,
    }
}
