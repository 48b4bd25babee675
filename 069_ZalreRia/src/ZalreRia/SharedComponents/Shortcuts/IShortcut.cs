using System;

namespace ZalreRia.SharedComponents.Shortcuts
{
    /// <summary>
    /// A shortcut the user can run: a file, a key sequence or a predefined action.
    /// </summary>
    public interface IShortcut : ICloneable, IEquatable<IShortcut>
    {
        Guid Id { get; }

        string Title { get; set; }

        bool IsEnabled { get; set; }
    }
}
