/*
 * Returns the nullable's value, or the given fallback when it has none.
 */
namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class NullableExtensions
    {
        public static T GetValueOr<T>(this T? instance, T t) where T : struct
        {
            return instance.HasValue ? instance.Value : t;
        }
    }
}
