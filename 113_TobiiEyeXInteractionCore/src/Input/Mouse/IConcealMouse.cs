/*
 * A named source of a conceal-mouse flag with a change event.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public interface IConcealMouse
    {
        event EventHandler ConcealMouseChanged;
        bool ConcealMouse { get;  }
        string Name { get; }
    }
}
