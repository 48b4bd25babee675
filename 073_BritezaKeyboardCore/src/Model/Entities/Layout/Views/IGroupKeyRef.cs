/*
 * A reference to a key of type T together with its Order inside a group.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout.Views
{
    public interface IGroupKeyRef<out T>
    {
        T Key { get; }

        int Order { get; }
    }
}
