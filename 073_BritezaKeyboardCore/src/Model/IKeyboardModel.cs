/*
 * Keyboard model that holds the loaded layout, the on/off state of each toggle key, the current
 * predictions and the modifier state. Load accepts a layout from a Uri, a Stream or an ILayout
 * that is already built, and the model is disposable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Briteza.Keyboard.Core.Model.Entities.Layout;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.Model.Entities.Modifiers;

namespace Briteza.Keyboard.Core.Model
{
    internal interface IKeyboardModel : IDisposable
    {
        ILayout Layout { get; }

        IDictionary<IToggleKey, bool> ToggleKeyStates { get; }

        IReadOnlyList<string> Predictions { get; set; }

        ModifierState ModifierState { get; }

        void Load(Uri uri);

        void Load(Stream stream);

        void Load(ILayout layout);
    }
}
