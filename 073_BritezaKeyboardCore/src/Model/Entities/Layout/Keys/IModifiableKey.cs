/*
 * Key whose Modifiers map gives a string for each Modifiers value.
 */
using System.Collections.Generic;

namespace Briteza.Keyboard.Core.Model.Entities.Layout.Keys
{
    public interface IModifiableKey : IKey
    {
        IReadOnlyDictionary<Modifiers, string> Modifiers { get; set; }
    }
}
