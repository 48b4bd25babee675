/*
 * A selector given by a set of trigger names; IEquatable lets it serve as a key in the Styles
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Briteza.Keyboard.Core.ViewModel.Style.StyleSelectors
{
    public interface IStyleSelector : IEquatable<IStyleSelector>
    {
        ISet<string> Triggers { get; }
    }
}
