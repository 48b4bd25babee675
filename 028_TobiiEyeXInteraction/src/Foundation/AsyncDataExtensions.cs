/*
 * Extracts an ErrorMessage property from async result data, returning false and a null message
 * when the data is no property bag.
 */
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation
{
    public static class AsyncDataExtensions
    {
        public static bool TryGetErrorMessage(this IAsyncData asyncData, out string errorMessage)
        {
            var propertyBag = asyncData.GetDataAs<PropertyBag>();
            if (propertyBag == null)
            {
                errorMessage = null;
                return false;
            }

            return propertyBag.TryGetPropertyValue("ErrorMessage", out errorMessage);
        }
    }
}
