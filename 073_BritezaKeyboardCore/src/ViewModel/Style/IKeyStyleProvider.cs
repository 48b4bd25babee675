/*
 * Supplies style packs: one default pack and a lookup by style id string.
 */
using Briteza.Keyboard.Core.ViewModel.Style.StylePacks;

namespace Briteza.Keyboard.Core.ViewModel.Style
{
    public interface IKeyStyleProvider<T> where T : IKeyStyle
    {
        IKeyStylePack<T> DefaultStylePack { get; }

        IKeyStylePack<T> GetStylePack(string styleId);
    }
}
