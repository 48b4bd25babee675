/*
 * Backs a WPF confirmation dialog: the string properties feed the window's bindings, and three
 * relay commands route button clicks to Close, Confirm and Cancel. Show builds a fresh
 * ConfirmationDialogWindow with this object as DataContext, displays it, and moves it near the
 * taskbar when a position can be computed. Confirm and Cancel close the window first, then run the
 * matching action supplied by the caller. IsOpened reads the current window's visibility, so Show
 * and Close do nothing when the dialog is already in the requested state.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog.Views;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog.ViewModels
{
    public class ConfirmationDialogViewModel : ViewModelBase, IConfirmationDialog
    {
        /// <summary>
        /// Holds the window from the latest Show and keeps it after closing; IsOpened is false
        /// until the first Show.
        /// </summary>
        private ConfirmationDialogWindow _view;

        private string _title = string.Empty;
        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value); }
        }

        private string _description = string.Empty;
        public string Description
        {
            get { return _description; }
            set { Set(ref _description, value); }
        }

        public Action ConfirmAction { get; set; }

        public Action CancelAction { get; set; }

        private ICommand _confirmCommand;
        public ICommand ConfirmCommand
        {
            get { return _confirmCommand; }
            private set
            {
                Set(ref _confirmCommand, value);
                RaisePropertyChanged(() => IsConfirmButtonVisible);
            }
        }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            private set
            {
                Set(ref _cancelCommand, value);
                RaisePropertyChanged(() => IsCancelButtonVisible);
            }
        }

        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            private set
            {
                Set(ref _closeCommand, value);
            }
        }

        private string _confirmButtonName = string.Empty;

        public string ConfirmButtonName
        {
            get { return _confirmButtonName; }
            set { Set(ref _confirmButtonName, value); }
        }

        private string _cancelButtonName = string.Empty;

        public string CancelButtonName
        {
            get { return _cancelButtonName; }
            set { Set(ref _cancelButtonName, value); }
        }

        private string _checkboxName = string.Empty;

        public string CheckboxName
        {
            get { return _checkboxName; }
            set { Set(ref _checkboxName, value); }
        }

        private bool _checkboxChecked = false;

        /// <summary>
        /// The public setter lets the view's checkbox write its state back; the interface exposes
        /// only the getter.
        /// </summary>
        public bool CheckboxChecked
        {
            get { return _checkboxChecked; }
            set { Set(ref _checkboxChecked, value); }
        }

        /// <summary>
        /// Each button and the checkbox appears only when its caption is non-empty, so a null
        /// caption from ConfirmationDialogValues hides that control.
        /// </summary>
        public bool IsConfirmButtonVisible => !string.IsNullOrEmpty(ConfirmButtonName);
        public bool IsCancelButtonVisible => !string.IsNullOrEmpty(CancelButtonName);

        public bool IsCheckboxVisible => !string.IsNullOrEmpty(CheckboxName);

        public bool IsOpened => _view?.IsVisible ?? false;

        
        /// <summary>
        /// The commands have no can-execute check, so the buttons are always enabled.
        /// </summary>
        public ConfirmationDialogViewModel()
        {
            CloseCommand = new RelayCommand(Close);
            ConfirmCommand = new RelayCommand(Confirm);
            CancelCommand = new RelayCommand(Cancel);
        }

        public void Show()
        {
            if (IsOpened)
            {
                return;
            }

            _view = new ConfirmationDialogWindow
            {
                DataContext = this,
            };

            _view.Show();
            // The position is set after Show so that Width and Height belong to the displayed
            // window; if no position is found, the window keeps the placement WPF gave it.
            if (TaskBarLocationProvider.CalculateWindowPositionByTaskbar(_view.Width, _view.Height, out double left, out double top, 10))
            {
                _view.Left = left;
                _view.Top = top;
            }
        }

        /// <summary>
        /// Closing before the action means the action runs with the dialog already closed; a null
        /// ConfirmAction only closes the dialog.
        /// </summary>
        private void Confirm()
        {
            Close();
            ConfirmAction?.Invoke();
        }

        private void Cancel()
        {
            Close();
            CancelAction?.Invoke();
        }

        public void Close()
        {
            if (!IsOpened)
            {
                return;
            }
            
            _view?.Close();
        }
    }
}
