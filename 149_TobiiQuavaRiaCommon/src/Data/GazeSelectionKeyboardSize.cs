/*
 * Two gaze selection keyboard sizes with explicit underlying integer values.
 */
namespace Tobii.QuavaRia.Common.Data
{
    public enum GazeSelectionKeyboardSize
    {
        Small = 24,

        Large = 33,
    }
}
