/*
 * Lookup criteria for GetItemStateBy; All is the zero default.
 */
namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    public enum FindBy
    {
        All, 
        Tag, 
        Name,
        Text
    }
}
