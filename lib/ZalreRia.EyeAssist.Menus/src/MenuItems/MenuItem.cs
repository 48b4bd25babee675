namespace ZalreRia.EyeAssist.Menus.MenuItems
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Client.Settings;
    using SharedComponents.Localization;
    using SharedComponents.Utilities;
    using SharedComponents.ViewModel;
    using Transitions;

    /// <summary>
    /// A page of a menu: its view model, told when the menu enters and leaves it. Pages of one group list
    /// each other in <see cref="Tabs"/> (page name to the translation key of its tab title).
    /// </summary>
    public class MenuItem : PropertyChangedBase, IDisposable
    {
        private bool _isHeaderVisible = true;
        private bool _isGoToStartEnabled = true;
        private Dictionary<string, string> _tabs;

        public MenuItem(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
        {
            Name = name;
            MenuController = menuController;
            SettingsProvider = settingsProvider;
            LocalizedResources = localizedResources;
            TransitionCommand = new Command(OnTransitionCommandExecuted, parameter => true);
        }

        public string Name { get; private set; }

        /// <summary>
        /// Moves the menu on: the parameter is a <see cref="TransitionDirection"/> or a page name.
        /// </summary>
        public ICommand TransitionCommand { get; private set; }

        public bool IsHeaderVisible
        {
            get { return _isHeaderVisible; }
            set
            {
                _isHeaderVisible = value;
                NotifyPropertyChanged("IsHeaderVisible");
            }
        }

        /// <summary>
        /// Whether the page offers the way back to the menu's start page.
        /// </summary>
        public bool IsGoToStartEnabled
        {
            get { return _isGoToStartEnabled; }
            set
            {
                _isGoToStartEnabled = value;
                NotifyPropertyChanged("IsGoToStartEnabled");
            }
        }

        public Dictionary<string, string> Tabs
        {
            get { return _tabs; }
            set
            {
                _tabs = value;
                NotifyPropertyChanged("Tabs");
            }
        }

        protected IMenuController MenuController { get; private set; }

        protected SettingsProvider SettingsProvider { get; private set; }

        protected ILocalizedResources LocalizedResources { get; private set; }

        /// <summary>
        /// The menu entered this page from <paramref name="source"/> (null when the menu was shown).
        /// </summary>
        public virtual void OnEnter(string source, object data = null)
        {
        }

        /// <summary>
        /// The menu is about to leave this page for <paramref name="target"/>; setting
        /// <paramref name="cancel"/> keeps it here.
        /// </summary>
        public virtual void OnLeaving(string target, ref bool cancel)
        {
        }

        /// <summary>
        /// The menu left this page for <paramref name="target"/> (null when the menu was hidden or closed).
        /// </summary>
        public virtual void OnLeave(string target)
        {
        }

        /// <summary>
        /// The menu is about to be hidden or closed at this page; setting <paramref name="cancel"/> keeps
        /// it shown.
        /// </summary>
        public virtual void OnHidingMenu(ref bool cancel, object data = null)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
        }

        private void OnTransitionCommandExecuted(object parameter)
        {
            if (parameter is TransitionDirection)
            {
                MenuController.Transition((TransitionDirection)parameter);
            }
            else
            {
                MenuController.Transition(Convert.ToString(parameter));
            }
        }
    }
}
