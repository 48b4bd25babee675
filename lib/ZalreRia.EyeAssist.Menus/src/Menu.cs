namespace ZalreRia.EyeAssist.Menus
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using MenuItems;

    /// <summary>
    /// A menu whose pages have views: each page's view is made the first time the page is shown and is
    /// then the menu's <see cref="CurrentMenuItemContent"/>, with the page as its data context (a page
    /// added without a view has none).
    /// </summary>
    public class Menu : MenuBase
    {
        private readonly Dictionary<string, Lazy<FrameworkElement>> _views = new Dictionary<string, Lazy<FrameworkElement>>();
        private FrameworkElement _currentMenuItemContent;

        /// <summary>
        /// What the window's close button does (the program sets it).
        /// </summary>
        public System.Windows.Input.ICommand CloseCommand { get; set; }

        public virtual FrameworkElement CurrentMenuItemContent
        {
            get { return _currentMenuItemContent; }
            set
            {
                _currentMenuItemContent = value;
                if (_currentMenuItemContent != null && _currentMenuItemContent.DataContext == null)
                {
                    _currentMenuItemContent.DataContext = GetMenuItem(CurrentMenuItemName);
                }

                NotifyPropertyChanged("CurrentMenuItemContent");
            }
        }

        public void AddMenuItem(MenuItem menuItem, Lazy<FrameworkElement> view)
        {
            AddMenuItem(menuItem);
            _views[menuItem.Name] = view;
        }

        protected override void OnCurrentMenuItemChanged()
        {
            Lazy<FrameworkElement> view;
            CurrentMenuItemContent = _views.TryGetValue(CurrentMenuItemName, out view) ? view.Value : null;
        }
    }
}
