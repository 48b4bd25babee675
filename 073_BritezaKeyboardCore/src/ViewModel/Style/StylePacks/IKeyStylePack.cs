/*
 * A set of styles of type T: one default style plus a map from selector to style.
 */
using System.Collections.Generic;
using Briteza.Keyboard.Core.ViewModel.Style.StyleSelectors;

namespace Briteza.Keyboard.Core.ViewModel.Style.StylePacks
{
    public interface IKeyStylePack<T> where T : IKeyStyle
    {
        T DefaultStyle { get; }

        IReadOnlyDictionary<IStyleSelector, T> Styles { get; }
    }
}
