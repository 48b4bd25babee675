namespace Tobii.GazeSelection.InputMethods
{
    using System;
    using System.Windows.Input;
    using Tobii.GazeSelection.Common.LowLevelHooks;
    using Tobii.GazeSelection.Common.Settings;
    using ZalreRia.SharedComponents.Utilities;

    /// <summary>
    /// How the user runs the selected workflow besides looking at it.
    /// </summary>
    public interface IInputMethod : IDisposable
    {
        event EventHandler Activated;
    }

    /// <summary>
    /// Dwell: looking long enough runs the selection, which the task selection times; no other
    /// input activates.
    /// </summary>
    public class DwellInputMethod : IInputMethod
    {
        public event EventHandler Activated;

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Switch: releasing the switch key runs the selection.
    /// </summary>
    public class SwitchInputMethod : IInputMethod
    {
        private readonly ILowLevelHooksWrapper _lowLevelHooksWrapper;
        private readonly Key _switchKey;

        public SwitchInputMethod(ILowLevelHooksWrapper lowLevelHooksWrapper, Key switchKey)
        {
            _lowLevelHooksWrapper = lowLevelHooksWrapper;
            _switchKey = switchKey;
            _lowLevelHooksWrapper.RegisterKeyEventHandler(_switchKey, KeyMessage.KeyUp, OnSwitchKeyUp);
        }

        public event EventHandler Activated;

        public void Dispose()
        {
            _lowLevelHooksWrapper.UnregisterKeyEventHandler(_switchKey, KeyMessage.KeyUp, OnSwitchKeyUp);
        }

        private void OnSwitchKeyUp(object sender, LowLevelKeyboardEventArgs e)
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Makes the input method the activation method setting names.
    /// </summary>
    public class InputMethodFactory
    {
        private readonly ISettingsStore _settingsStore;

        public InputMethodFactory(ISettingsStore settingsStore)
        {
            _settingsStore = settingsStore;
        }

        public IInputMethod Create(ILowLevelHooksWrapper lowLevelHooksWrapper, Key switchKey)
        {
            return _settingsStore.GetValueOrDefault(GazeSelectionSettings.ActivationMethod) == ActivationMethod.Switch
                ? (IInputMethod)new SwitchInputMethod(lowLevelHooksWrapper, switchKey)
                : new DwellInputMethod();
        }
    }
}
