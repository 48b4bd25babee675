/*
 * Direction of prediction scrolling, where None is the default value 0.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout.Keys
{
    public enum PredictionScrolling
    {
        None,
        Previous,
        Next
    }
}
