/*
 * View model for one key on screen. It exposes the key's grid placement, label, icon and toggle
 * state, raises Pressed, Released and Activated with a string value, and offers these same actions
 * as ICommand objects for UI binding. Styles are added per IStyleSelector next to a default style.
 * Named triggers are switched on or off through SetTriggerState, and the style in effect is read
 * from CurrentStyle.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Briteza.Keyboard.Core.Utilities.EventArgs;
using Briteza.Keyboard.Core.ViewModel.Style;
using Briteza.Keyboard.Core.ViewModel.Style.StyleSelectors;

namespace Briteza.Keyboard.Core.ViewModel.KeyViewModels
{
    public interface IKeyViewModel : INotifyPropertyChanged, IDisposable
    {
        event EventHandler<ValueEventArgs<string>> Pressed;

        event EventHandler<ValueEventArgs<string>> Released;

        event EventHandler<ValueEventArgs<string>> Activated;

        event EventHandler<ValueChangedEventArgs<string>> LabelChanged;

        event EventHandler<ValueChangedEventArgs<bool?>> IsToggledChanged;

        event EventHandler<ValueChangedEventArgs<KeySpacing>> BaseSpacingChanged;

        event EventHandler<ValueChangedEventArgs<double?>> BaseFontSizeChanged;

        event EventHandler<ValueChangedEventArgs<IKeyStyle>> StyleChanged;

        ICommand ActivatedCommand { get; }

        ICommand PressedCommand { get; }

        ICommand ReleasedCommand { get; }

        string Id { get; }

        string Label { get; set; }

        string Icon { get; set; }

        /// <summary>
        /// Nullable, so besides true and false it can hold null.
        /// </summary>
        bool? IsToggled { get; set; }

        KeySpacing BaseSpacing { get; set; }

        double? BaseFontSize { get; set; }

        int Row { get; }

        int Column { get; }

        int RowSpan { get; }

        int ColumnSpan { get; }

        string StyleId { get; }

        IKeyStyle CurrentStyle { get; }

        void AddStyle(IStyleSelector selector, IKeyStyle style);

        void ClearStyles();

        IKeyStyle GetDefaultStyle();

        void SetDefaultStyle(IKeyStyle style);

        void SetTriggerState(string trigger, bool state);
    }
}
