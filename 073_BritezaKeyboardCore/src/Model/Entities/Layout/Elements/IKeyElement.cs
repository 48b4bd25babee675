/*
 * A key placed on the grid with its own style. The covariant T lets an IKeyElement<ITextKey> stand
 * in for an IKeyElement<IKey>.
 */
using Briteza.Keyboard.Core.Model.Entities.Layout.Grid;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;

namespace Briteza.Keyboard.Core.Model.Entities.Layout.Elements
{
    public interface IKeyElement<out T> : IGridElement where T : IKey
    {
        T Key { get; }

        string Style { get; set; }
    }
}
