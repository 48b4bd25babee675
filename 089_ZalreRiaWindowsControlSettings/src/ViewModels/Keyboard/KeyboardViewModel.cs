/*
 * Backs the keyboard settings page. It mirrors keyboard size, word prediction, sound feedback and
 * the selected layout file from SettingsProvider, and reloads the list of layout files each time
 * the page is entered. Layouts are read through KeyboardLayoutManager from the Windows Control
 * install folder and shown in a lazily created picker window. The picker is paged by
 * KeyboardLayoutsPerPage, with _firstKeyboardLayoutItem as the start index shared by the paging
 * commands and the arrow and page properties. Change events from SettingsProvider become property
 * notifications, and leaving the page hides the picker.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ZalreRia.EyeAssist.Client.Applet;
using ZalreRia.EyeAssist.Client.Interaction;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.EyeAssist.Common;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Utilities;
using ZalreRia.WindowsControl.Settings.Enums;
using ZalreRia.WindowsControl.Settings.Models;
using ZalreRia.WindowsControl.Settings.Utilities;
using ZalreRia.WindowsControl.Settings.Views.Keyboard;
using ZalreRia.SharedComponents.DisplayAreaHandling;

namespace ZalreRia.WindowsControl.Settings.ViewModels.Keyboard
{
    public sealed class KeyboardViewModel : MenuItem
    {
        public KeyboardViewModel(string name,
                                 IMenuController menuController,
                                 Dictionary<string, string> tabs,
                                 SettingsProvider settingsProvider,
                                 ILocalizedResources localizedResources,
                                 IEyeTrackedScreenProvider eyeTrackedScreenProvider)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            Tabs = tabs;
            KeyboardLayouts = new ObservableCollection<KeyboardLayout>();
            // The applet's DirectoryLocation is the folder whose KeyboardLayouts subfolder
            // UpdateKeyboardLayouts scans.
            _windowsControlApplication = new WindowsControlApplication(new ClientLog());

            _eyeTrackedScreenProvider = eyeTrackedScreenProvider;

            // Assigning the collection to itself reruns the setter, which re-marks IsSelected
            // against the new file path and raises notifications for the list, the selection and
            // the current page.
            SettingsProvider.WindowsControlKeyboardLanguageFilePathChanged += (sender, args) => KeyboardLayouts = KeyboardLayouts;
            SettingsProvider.WindowsControlKeyboardSizeChanged += (sender, args) => NotifyPropertyChanged(() => KeyboardSize);
            SettingsProvider.WindowsControlUseWordPredictionChanged += (sender, args) => NotifyPropertyChanged(() => IsWordPredictionEnabled);
            SettingsProvider.WindowsControlKeyboardSoundChanged += (sender, args) => NotifyPropertyChanged(() => IsSoundFeedbackEnabled);
            SettingsProvider.GlobalActivationMethodChanged += (sender, args) => NotifyPropertyChanged(() => IsActivationMethodDwell);

            // Opening the picker is allowed only once at least one layout has been loaded.
            ChangeLanguageCommand = new Command(OnExecuteChangeLanguageCommand, o => KeyboardLayouts.Count > 0);
            CloseLanguagePanelCommand = new Command(OnExecuteCloseLanguagePanelCommand, o => true);
            PreviousPageCommand = new Command(OnExecutePreviousPageCommand, o => true);
            NextPageCommand = new Command(OnExecuteNextPageCommand, o => true);
        }

        /// <summary>
        /// Handlers are attached straight to the screen provider, so subscribers receive its events
        /// directly and removing them detaches them there.
        /// </summary>
        public event EventHandler<ScreenChangedEventArgs> ScreenChanged
        {
            add
            {
                _eyeTrackedScreenProvider.EyeTrackedScreenChanged += value;
            }

            remove
            {
                _eyeTrackedScreenProvider.EyeTrackedScreenChanged -= value;
            }
        }

        public ICommand ChangeLanguageCommand { get; private set; }

        public ICommand CloseLanguagePanelCommand { get; private set; }

        public ICommand PreviousPageCommand { get; private set; }

        public ICommand NextPageCommand { get; private set; }

        public KeyboardSize KeyboardSize
        {
            get 
            {
                // A stored number that is not a defined KeyboardSize reads as Large; the stored
                // setting itself is left unchanged.
                if (!Enum.IsDefined(typeof(KeyboardSize), SettingsProvider.WindowsControlKeyboardSize))
                {
                    return KeyboardSize.Large;
                }

                return (KeyboardSize)SettingsProvider.WindowsControlKeyboardSize; 
            }

            set
            {
                SettingsProvider.WindowsControlKeyboardSize = (int)value;
                NotifyPropertyChanged("KeyboardSize");
            }
        }

        public bool IsWordPredictionEnabled
        {
            get
            {
                return SettingsProvider.WindowsControlUseWordPrediction;
            }

            set
            {
                SettingsProvider.WindowsControlUseWordPrediction = value;
                NotifyPropertyChanged("IsWordPredictionEnabled");
            }
        }

        public bool IsSoundFeedbackEnabled
        {
            get
            {
                return SettingsProvider.WindowsControlKeyboardSound;
            }

            set
            {
                SettingsProvider.WindowsControlKeyboardSound = value;
                NotifyPropertyChanged("IsSoundFeedbackEnabled");
            }
        }

        /// <summary>
        /// Read-only; bindings are refreshed through the GlobalActivationMethodChanged subscription
        /// in the constructor.
        /// </summary>
        public bool IsActivationMethodDwell
        {
            get
            {
                return SettingsProvider.GlobalActivationMethod == ActivationMethod.Dwell;
            }
        }

        /// <summary>
        /// Page size for the picker. It is 0 until assigned, and changing it re-raises the arrow,
        /// list and page notifications because all of them depend on it.
        /// </summary>
        public int KeyboardLayoutsPerPage 
        { 
            get
            {
                return _keyboardLayoutsPerPage;
            }

            set
            {
                _keyboardLayoutsPerPage = value;
                NotifyPropertyChanged(() => IsLeftArrowVisible);
                NotifyPropertyChanged(() => IsRightArrowVisible);
                NotifyPropertyChanged(() => KeyboardLayouts);
                NotifyPropertyChanged(() => KeyboardLayoutsPage);
            }
        }
        
        public KeyboardLayout SelectedKeyboardLayout
        {
            get
            {
                // Matching uses string Equals, so file paths compare ordinally and
                // case-sensitively.
                var keyboardLayout = KeyboardLayouts.FirstOrDefault(kl => kl.FilePath.Equals(SettingsProvider.WindowsControlKeyboardLanguageFilePath));
                if (keyboardLayout != null)
                {
                    return keyboardLayout;
                }

                // With no match, for example before OnEnter has loaded the list, a new selected
                // layout is built from the stored path. It is not a member of KeyboardLayouts, so
                // IndexOf on it returns -1.
                var filePath = SettingsProvider.WindowsControlKeyboardLanguageFilePath;
                return new KeyboardLayout(KeyboardLayoutManager.GetKeyboardLayoutFriendlyName(filePath), filePath, true);
            }

            set
            {
                // Only the path is stored; the getter resolves it back to a list item.
                SettingsProvider.WindowsControlKeyboardLanguageFilePath = value.FilePath;
                NotifyPropertyChanged(() => SelectedKeyboardLayout);
            }
        }

        public ObservableCollection<KeyboardLayout> KeyboardLayouts
        {
            get
            {
                return _keyboardLayouts;
            }

            private set
            {
                _keyboardLayouts = value;

                // Selection is marked by friendly name, not by path, so every layout whose name
                // equals the name derived from the stored file is flagged.
                var layoutName = KeyboardLayoutManager.GetKeyboardLayoutFriendlyName(SettingsProvider.WindowsControlKeyboardLanguageFilePath);
                foreach (var kl in KeyboardLayouts)
                {
                    kl.IsSelected = kl.Name.Equals(layoutName);
                }
                
                NotifyPropertyChanged("KeyboardLayouts");
                NotifyPropertyChanged(() => SelectedKeyboardLayout);
                NotifyPropertyChanged(() => KeyboardLayoutsPage);
            }
        }

        public ObservableCollection<KeyboardLayout> KeyboardLayoutsPage
        {
            get
            {
                // Resets to the first page when the start index lies past the end, for example
                // after a reload returned fewer layouts.
                if (_firstKeyboardLayoutItem >= KeyboardLayouts.Count)
                {
                    _firstKeyboardLayoutItem = 0;
                }

                // A new collection is built on each read, so bindings get a fresh page object
                // after each notification.
                return new ObservableCollection<KeyboardLayout>(KeyboardLayouts.Skip(_firstKeyboardLayoutItem)
                                                                               .Take(KeyboardLayoutsPerPage));
            }
        }

        public bool IsLeftArrowVisible
        {
            get
            {
                // Example with 3 per page: start 3 gives 0 >= 0, so a previous page exists; start
                // 0 gives -3, so none.
                return (_firstKeyboardLayoutItem - KeyboardLayoutsPerPage) >= 0;
            }
        }

        public bool IsRightArrowVisible
        {
            get
            {
                // Example with 3 per page and 7 layouts: start 3 gives 6 < 7, so a next page
                // exists; start 6 gives 9, so none.
                return (_firstKeyboardLayoutItem + KeyboardLayoutsPerPage) < KeyboardLayouts.Count;
            }
        }

        public override void OnEnter(string source, object data = null) 
        {
            base.OnEnter(source, data);
            // Re-reads the folder on every entry, so added or removed layout files show up when
            // the page is revisited.
            UpdateKeyboardLayouts();
        }

        public override void OnLeave(string target)
        {
            base.OnLeave(target);

            // Close the language picker.
            OnExecuteCloseLanguagePanelCommand(null);
        }

        /// <summary>
        /// Each layout whose Name matches is flagged and written to settings through
        /// SelectedKeyboardLayout. When names repeat, the path of the last match is the one kept.
        /// </summary>
        public void UpdateSelectedLanguage(string layoutName)
        {
            foreach (var layout in KeyboardLayouts)
            {
                if (layout.Name.Equals(layoutName))
                {
                    layout.IsSelected = true;
                    SelectedKeyboardLayout = layout;
                }
                else
                {
                    layout.IsSelected = false;
                }
            }
        }

        private void OnExecuteCloseLanguagePanelCommand(object parameter)
        {
            // The picker is hidden rather than closed, so the next ChangeLanguageCommand reuses
            // the same window.
            if (_keyboardLayoutPicker != null)
            {
                _keyboardLayoutPicker.Hide();
            }
        }

        private void OnExecuteChangeLanguageCommand(object parameter)
        {
            // Created once and kept for later opens; it binds to this view model and is owned by
            // the main window.
            if (_keyboardLayoutPicker == null)
            {
                _keyboardLayoutPicker = new KeyboardLayoutPickerView(_eyeTrackedScreenProvider)
                {
                    Owner = Application.Current.MainWindow,
                    Opacity = 0,
                    DataContext = this
                };     
            }

            _keyboardLayoutPicker.Show();

            // Moves the start index to the page that holds the current selection. Example with 3
            // per page: index 7 gives Floor(7/3) = 2, so the page starts at 6 and shows items 6 to
            // 8. When the selection is not in the list, the previous start index is kept.
            var selectedLayoutIndex = KeyboardLayouts.IndexOf(SelectedKeyboardLayout);
            if (selectedLayoutIndex > -1)
            {
                var mod = (int)Math.Floor((double)selectedLayoutIndex / KeyboardLayoutsPerPage);
                _firstKeyboardLayoutItem = mod * KeyboardLayoutsPerPage;
            }

            NotifyPropertyChanged(() => IsLeftArrowVisible);
            NotifyPropertyChanged(() => IsRightArrowVisible);
            NotifyPropertyChanged(() => KeyboardLayoutsPage);
            // The window stays transparent until the page notifications above have been raised,
            // and is made opaque only after them.
            _keyboardLayoutPicker.Opacity = 1.0;
        }

        private void OnExecuteNextPageCommand(object parameter)
        {
            // The step is not bounded here. IsLeftArrowVisible and IsRightArrowVisible report
            // whether a further page exists, and KeyboardLayoutsPage returns to the first page if
            // the start passes the end.
            _firstKeyboardLayoutItem += KeyboardLayoutsPerPage;
            NotifyPropertyChanged(() => IsLeftArrowVisible);
            NotifyPropertyChanged(() => IsRightArrowVisible);
            NotifyPropertyChanged(() => KeyboardLayoutsPage);
        }

        private void OnExecutePreviousPageCommand(object parameter)
        {
            _firstKeyboardLayoutItem -= KeyboardLayoutsPerPage;
            NotifyPropertyChanged(() => IsLeftArrowVisible);
            NotifyPropertyChanged(() => IsRightArrowVisible);
            NotifyPropertyChanged(() => KeyboardLayoutsPage);
        }

        private void UpdateKeyboardLayouts()
        {
            // Every .kbd file becomes an entry, including files whose name could not be resolved,
            // which get an empty name. Building the collection runs the lazy file enumeration and
            // one XML load per file.
            var layouts = KeyboardLayoutManager.GetAllKeyboardLayouts(_windowsControlApplication.DirectoryLocation).Select(f => new KeyboardLayout(KeyboardLayoutManager.GetKeyboardLayoutFriendlyName(f), f));            
            KeyboardLayouts = new ObservableCollection<KeyboardLayout>(layouts);
        }

        private readonly IEyeTrackedScreenProvider _eyeTrackedScreenProvider;
        private readonly IApplet _windowsControlApplication;
        private ObservableCollection<KeyboardLayout> _keyboardLayouts;
        private KeyboardLayoutPickerView _keyboardLayoutPicker;
        /// <summary>
        /// Index into KeyboardLayouts of the first item on the visible picker page; shared by the
        /// page commands, the arrow properties and KeyboardLayoutsPage.
        /// </summary>
        private int _firstKeyboardLayoutItem;
        private int _keyboardLayoutsPerPage;
    }
}
