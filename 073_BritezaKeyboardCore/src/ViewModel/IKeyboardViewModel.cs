/*
 * Public face of the keyboard for a UI. It loads a layout and can open a chosen view, then exposes
 * the current view's grid size, key view models, groups and modifier state. It raises separate
 * down, up and activated events for text, command and prediction keys. Text and command events
 * carry ModifiableKeyEventArgs with an effective key, while prediction events carry only
 * KeyEventArgs. Property changes are reported through INotifyPropertyChanged, and styling, font
 * size and spacing are set through its members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Briteza.Common.Logging;
using Briteza.Keyboard.Core.Model.Business.KeyDispatcher;
using Briteza.Keyboard.Core.Model.Entities.Layout;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Command;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Prediction;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Text;
using Briteza.Keyboard.Core.Model.Entities.Layout.Views;
using Briteza.Keyboard.Core.Model.Entities.Modifiers;
using Briteza.Keyboard.Core.Utilities.EventArgs;
using Briteza.Keyboard.Core.ViewModel.KeyViewModels;
using Briteza.Keyboard.Core.ViewModel.Style;

namespace Briteza.Keyboard.Core.ViewModel
{
    public interface IKeyboardViewModel : IDisposable, INotifyPropertyChanged
    {
        ILayout Layout { get; }

        string LayoutId { get; }

        string ViewId { get; }

        IReadOnlyList<string> ViewIds { get; }

        Language Language { get; }

        int Rows { get; }

        int Columns { get; }

        int PredictionSlots { get; }

        IReadOnlyList<IKeyViewModel> Keys { get; }

        ModifierState ModifierState { get; }

        IEnumerable<IGroup<string>> Groups { get; }

        ILog Logger { get; }

        bool HasPredictionScrollingKeys { get; }

        bool IsPredictionScrollingEnabled { get; set; }

        bool ShowsEffectiveKeys { get; set; }

        bool StickyModifiers { get; set; }

        IKeyStyleProvider<IKeyStyle> KeyStyleProvider { get; set; }

        event EventHandler ViewChanged;

        event EventHandler<ModifiableKeyEventArgs<ITextKey>> TextKeyDown;

        event EventHandler<ModifiableKeyEventArgs<ITextKey>> TextKeyUp;

        event EventHandler<ModifiableKeyEventArgs<ITextKey>> TextKeyActivated;

        event EventHandler<ModifiableKeyEventArgs<ICommandKey>> CommandKeyDown;

        event EventHandler<ModifiableKeyEventArgs<ICommandKey>> CommandKeyUp;

        event EventHandler<ModifiableKeyEventArgs<ICommandKey>> CommandKeyActivated;

        event EventHandler<KeyEventArgs<IPredictionKey>> PredictionKeyDown;

        event EventHandler<KeyEventArgs<IPredictionKey>> PredictionKeyUp;

        event EventHandler<KeyEventArgs<IPredictionKey>> PredictionKeyActivated;

        event EventHandler<ValueEventArgs<bool>> ShowsEffectiveKeysChanged;

        event EventHandler<ValueEventArgs<ModifierState>> ModifierStateChanged;

        /// <summary>
        /// When viewId is left out it is null. The three Load overloads differ only in where the
        /// layout comes from: a Uri, a Stream or an ILayout that is already built.
        /// </summary>
        void Load(Uri uri, string viewId = null);

        void Load(Stream stream, string viewId = null);

        void Load(ILayout layout, string viewId = null);

        /// <summary>
        /// Takes a view id string, the same kind of value that is listed in ViewIds and reported as
        /// ViewId.
        /// </summary>
        void Navigate(string viewId);

        void SetPredictions(IReadOnlyList<string> predictions);

        IEnumerable<string> GetPredictions();

        /// <summary>
        /// The size is nullable, so null is a valid argument alongside numbers.
        /// </summary>
        void SetBaseFontSize(double? fontSize);

        void SetBaseKeySpacing(KeySpacing keySpacing);

        void UpdateKeyStyles();
    }
}
