/*
 * Lists the three ways an activation can be triggered: primary, secondary or double.
 */
namespace Tobii.EyeX.Interaction.Core
{
    public enum ActivateMode
    {
        Primary,
        Secondary,
        Double,
    }
}
