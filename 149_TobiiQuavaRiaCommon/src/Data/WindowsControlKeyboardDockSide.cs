/*
 * Where the Windows control keyboard docks: bottom or top.
 */
namespace Tobii.QuavaRia.Common.Data
{
    public enum WindowsControlKeyboardDockSide
    {
        Bottom,
        Top
    }
}
