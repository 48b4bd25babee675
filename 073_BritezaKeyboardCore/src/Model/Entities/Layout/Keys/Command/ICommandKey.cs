/*
 * Key that carries a command string and is also modifiable and toggleable through the interfaces
 * it inherits.
 */
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;

namespace Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Command
{
    public interface ICommandKey : IModifiableKey, IKey, IToggleKey
    {
        string Command { get; set; }
    }
}
