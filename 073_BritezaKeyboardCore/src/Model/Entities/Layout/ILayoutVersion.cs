/*
 * Layout version, held as a single double number.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout
{
    public interface ILayoutVersion
    {
        double Number { get; set; }
    }
}
