/*
 * Declares the factory that turns a layout key element into the key view model that the keyboard
 * shows.
 */
using Briteza.Keyboard.Core.Model.Entities.Layout.Elements;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.ViewModel.KeyViewModels;

namespace Briteza.Keyboard.Core
{
    public interface IKeyViewModelFactory
    {
        IKeyViewModel Create(IKeyElement<IKey> keyElement);
    }
}
