/*
 * Element kinds appended after '$' in item keys; Unknown is returned when parsing fails.
 */
namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    public enum IntegrationType
    {
        Unknown,
        Window,
        Button,
        ToggleButton,
        TabItem,
        TextBlock,
        TextBox,
        RadioButton,
        CheckBox,
        ScrollViewer,
        Other,
    }
}
