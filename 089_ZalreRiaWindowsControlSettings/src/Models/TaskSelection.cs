/*
 * Three task selection choices, numbered 0, 1 and 2 by default.
 */
namespace ZalreRia.WindowsControl.Settings.Models
{
    public enum TaskSelection
    {
        Primary,
        Secondary,
        Tertiary
    }
}
