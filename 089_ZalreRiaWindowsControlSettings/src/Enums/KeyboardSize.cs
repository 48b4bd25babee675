/*
 * Two keyboard sizes, whose underlying integer values are 24 and 33.
 */
namespace ZalreRia.WindowsControl.Settings.Enums
{
    public enum KeyboardSize
    {
        Small = 24,
        Large = 33
    }
}
