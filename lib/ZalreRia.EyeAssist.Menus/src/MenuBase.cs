namespace ZalreRia.EyeAssist.Menus
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using MenuItems;
    using SharedComponents.Extensions;
    using SharedComponents.Logging;
    using SharedComponents.ViewModel;
    using Transitions;

    /// <summary>
    /// A menu's pages and the ways between them, apart from the pages' views (see <see cref="Menu"/>).
    /// Moving from a page asks it first (OnLeaving), then tells it (OnLeave), makes the target current and
    /// tells the target (OnEnter); a hidden menu has already left its page. Moving by direction follows the transitions added from the current page;
    /// moving by name goes straight to the page. A name with no page leads to the "None" page where there
    /// is one.
    /// </summary>
    public class MenuBase : PropertyChangedBase, IMenuController, IDisposable
    {
        public const string PageNotFoundMenuItemName = "None";

        private readonly Dictionary<string, MenuItem> _menuItems = new Dictionary<string, MenuItem>();
        private readonly List<Transition> _transitions = new List<Transition>();
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private string _currentMenuItemName;
        private bool _isVisible;
        private bool _canCloseWithGaze;

        public event EventHandler<TransitionEventArgs> Transitioned;

        public event EventHandler<MenuVisibilityEventArgs> MenuShown;

        public event EventHandler<MenuVisibilityEventArgs> MenuHidden;

        public event EventHandler<MenuVisibilityEventArgs> MenuClosed;

        public bool IsVisible
        {
            get { return _isVisible; }
            private set
            {
                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        public string CurrentMenuItemName
        {
            get { return _currentMenuItemName; }
        }

        public string StartingMenuItemName { get; private set; }

        /// <summary>
        /// The page the menu is shown at when no page is named.
        /// </summary>
        public string DefaultStartingMenuItemName { get; set; }

        public bool CanCloseWithGaze
        {
            get { return _canCloseWithGaze; }
            set
            {
                _canCloseWithGaze = value;
                NotifyPropertyChanged("CanCloseWithGaze");
            }
        }

        public MenuItem GetMenuItem(string name)
        {
            MenuItem menuItem;
            return name != null && _menuItems.TryGetValue(name, out menuItem) ? menuItem : null;
        }

        /// <summary>
        /// Adds a way from <paramref name="source"/> forward to <paramref name="target"/> (not back).
        /// </summary>
        public void AddTransition(string source, string target)
        {
            _transitions.Add(new Transition(source, target, false));
        }

        /// <summary>
        /// Adds a way from <paramref name="source"/> back to <paramref name="target"/>.
        /// </summary>
        public void AddBackwardTransition(string source, string target)
        {
            _transitions.Add(new Transition(source, target, true));
        }

        public void Transition(TransitionDirection direction, object data = null)
        {
            var transition = _transitions.FirstOrDefault(t => t.Source == _currentMenuItemName && t.Leads(direction));
            if (transition == null)
            {
                Log.WarnFormat("No transition {0} from page '{1}'.", direction, _currentMenuItemName);
                return;
            }

            GoTo(transition.Target, direction, data);
        }

        public void Transition(string target, object data = null)
        {
            GoTo(target, null, data);
        }

        public void ShowMenu(string menuItemName, object data = null)
        {
            if (string.IsNullOrEmpty(menuItemName))
            {
                menuItemName = DefaultStartingMenuItemName;
            }

            StartingMenuItemName = menuItemName;
            GoTo(menuItemName, null, data);
            if (!IsVisible)
            {
                IsVisible = true;
                MenuShown.Raise(this, new MenuVisibilityEventArgs(_currentMenuItemName, data));
            }
        }

        public void ShowMenu(Action beforeShow, int delayMilliseconds, string menuItemName)
        {
            beforeShow();
            Task.Delay(delayMilliseconds).ContinueWith(task => _dispatcher.BeginInvoke(new Action(() => ShowMenu(menuItemName))));
        }

        public void HideMenu(object data = null)
        {
            if (LeaveShownMenu(data))
            {
                MenuHidden.Raise(this, new MenuVisibilityEventArgs(_currentMenuItemName, data));
            }
        }

        public void CloseMenu(object data = null)
        {
            if (LeaveShownMenu(data))
            {
                MenuClosed.Raise(this, new MenuVisibilityEventArgs(_currentMenuItemName, data));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adds a page (replacing one of the same name).
        /// </summary>
        public void AddMenuItem(MenuItem menuItem)
        {
            _menuItems[menuItem.Name] = menuItem;
        }

        /// <summary>
        /// Called when another page became current, before the page is told.
        /// </summary>
        protected virtual void OnCurrentMenuItemChanged()
        {
        }

        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                foreach (var menuItem in _menuItems.Values)
                {
                    menuItem.Dispose();
                }
            }
        }

        private void GoTo(string target, TransitionDirection? direction, object data)
        {
            if (!_menuItems.ContainsKey(target ?? string.Empty))
            {
                Log.WarnFormat("No page '{0}' in the menu.", target);
                target = PageNotFoundMenuItemName;
                if (!_menuItems.ContainsKey(target))
                {
                    return;
                }
            }

            var source = _currentMenuItemName;
            var current = IsVisible ? GetMenuItem(source) : null;
            if (current != null)
            {
                var cancel = false;
                current.OnLeaving(target, ref cancel);
                if (cancel)
                {
                    return;
                }

                current.OnLeave(target);
            }

            _currentMenuItemName = target;
            OnCurrentMenuItemChanged();
            NotifyPropertyChanged("CurrentMenuItemName");
            _menuItems[target].OnEnter(source, data);
            Transitioned.Raise(this, new TransitionEventArgs(source, target, direction, data));
        }

        /// <summary>
        /// False when the menu is not shown or its page keeps it shown.
        /// </summary>
        private bool LeaveShownMenu(object data)
        {
            if (!IsVisible)
            {
                return false;
            }

            var current = GetMenuItem(_currentMenuItemName);
            if (current != null)
            {
                var cancel = false;
                current.OnHidingMenu(ref cancel, data);
                if (cancel)
                {
                    return false;
                }

                current.OnLeave(null);
            }

            IsVisible = false;
            return true;
        }
    }
}
