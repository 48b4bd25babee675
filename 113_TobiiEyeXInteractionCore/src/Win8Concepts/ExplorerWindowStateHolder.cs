/*
 * Defers property changes until a commit. Setters of PendingPropertyChangeBase subclasses only
 * stage values by property name. Invalidate later writes each staged value into its backing field
 * by reflection, and raises PropertyChanged only when the stored value actually changes.
 * ExplorerWindowStateHolder applies this to seven single-window properties. It also keeps charms
 * bars and charms windows in handle-keyed dictionaries, with pending counterparts that Invalidate
 * merges. Getters return committed values only, so a caller stages a full snapshot and then calls
 * Invalidate once.
 */
namespace Tobii.EyeX.Interaction.Core.Win8Concepts
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.CompilerServices;

  public abstract class PendingPropertyChangeBase : INotifyPropertyChanged
  {
    /// <summary>
    /// Staged values are keyed by property name; setting the same property twice before Invalidate
    /// replaces the first value, so the last one wins.
    /// </summary>
    private readonly Dictionary<string, object> _pending;
    /// <summary>
    /// This is the runtime type, so the backing-field lookup finds private fields declared on the
    /// derived class.
    /// </summary>
    private readonly Type _thisType;

    protected PendingPropertyChangeBase()
    {
      _pending = new Dictionary<string, object>();
      _thisType = GetType();
    }

    public virtual bool HasPendingChanges()
    {
      return _pending.Count > 0;
    }

    /// <summary>
    /// Commits every staged value while holding the lock, so PropertyChanged handlers run under it,
    /// and then empties the stage.
    /// </summary>
    public virtual void Invalidate()
    {
      lock (_pending)
      {
        foreach (var kvp in _pending)
          HandlePropertyInvalidated(kvp.Key, kvp.Value);
        _pending.Clear();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Decides whether to notify when a backing field goes from null to its first value; the base
    /// always does.
    /// </summary>
    protected virtual bool RaiseChangedOnInit(object value)
    {
      return true;
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
      var h = PropertyChanged;
      if (h != null)
        h(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// CallerMemberName fills in the calling property, so a setter's plain SetPending(value) stages
    /// under, for example, "StartMenu". A null or empty name is ignored.
    /// </summary>
    protected void SetPending(object value, [CallerMemberName] string propertyName = null)
    {
      if (string.IsNullOrEmpty(propertyName)) return;

      lock (_pending)
      {
        if (!_pending.ContainsKey(propertyName))
          _pending.Add(propertyName, value);
        else
          _pending[propertyName] = value;
      }
    }

    private void HandlePropertyInvalidated(string propertyName, object value)
    {
      // Maps the property to its backing field by convention, so "StartMenu" becomes "_startMenu".
      // A property without such a non-public instance field throws FieldAccessException.
      var fieldName = string.Concat("_", char.ToLowerInvariant(propertyName[0]), propertyName.Substring(1));
      var field = _thisType.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
      if (field == null)
        throw new FieldAccessException(string.Format("Could not access backing field '{0}' for property '{1}'", fieldName, propertyName));

      var v = field.GetValue(this);
      if (v == null)
      {
        field.SetValue(this, value);
        if (RaiseChangedOnInit(value))
          OnPropertyChanged(propertyName);
      }
      else
      {
        // Change detection uses the value's Equals, so for ExplorerWindow a new instance with the
        // same handle and Active flag raises nothing.
        if (!v.Equals(value))
        {
          field.SetValue(this, value);
          OnPropertyChanged(propertyName);
        }
      }
    }
  }

  public class ExplorerWindowStateHolder : PendingPropertyChangeBase
  {
    private ExplorerWindow _startMenu;
    private ExplorerWindow _search;
    private ExplorerWindow _searchResults;
    private ExplorerWindow _searchResultFiles;
    private ExplorerWindow _searchResultSettings;
    private ExplorerWindow _recentApplicationsList;
    private ExplorerWindow _taskSwitcher;

    /// <summary>
    /// Committed charms entries are never removed; a handle that disappears stays here, marked
    /// inactive.
    /// </summary>
    private readonly Dictionary<IntPtr, ExplorerWindow> _charmsBars;
    private readonly Dictionary<IntPtr, ExplorerWindow> _pendingCharmsBars;
    private readonly Dictionary<IntPtr, ExplorerWindow> _charmsWindows;
    private readonly Dictionary<IntPtr, ExplorerWindow> _pendingCharmsWindows;

    public ExplorerWindowStateHolder()
    {
      _charmsBars = new Dictionary<IntPtr, ExplorerWindow>();
      _pendingCharmsBars = new Dictionary<IntPtr, ExplorerWindow>();
      _charmsWindows = new Dictionary<IntPtr, ExplorerWindow>();
      _pendingCharmsWindows = new Dictionary<IntPtr, ExplorerWindow>();
    }

    public ExplorerWindow StartMenu
    {
      get { return _startMenu; }
      set { SetPending(value); }
    }

    public ExplorerWindow Search
    {
      get { return _search; }
      set { SetPending(value); }
    }

    public ExplorerWindow SearchResults
    {
      get { return _searchResults; }
      set { SetPending(value); }
    }

    public ExplorerWindow SearchResultFiles
    {
      get { return _searchResultFiles; }
      set { SetPending(value); }
    }

    public ExplorerWindow SearchResultSettings
    {
      get { return _searchResultSettings; }
      set { SetPending(value); }
    }

    public ExplorerWindow RecentApplicationsList
    {
      get { return _recentApplicationsList; }
      set { SetPending(value); }
    }

    public ExplorerWindow TaskSwitcher
    {
      get { return _taskSwitcher; }
      set { SetPending(value); }
    }

    public void AddCharmsBar(IntPtr hWnd, ExplorerWindow charmsBar)
    {
      // Dictionary.Add throws ArgumentException if the same handle is staged twice before the next
      // Invalidate.
      _pendingCharmsBars.Add(hWnd, charmsBar);
    }

    public void AddCharmsWindow(IntPtr hWnd, ExplorerWindow charmsWindow)
    {
      _pendingCharmsWindows.Add(hWnd, charmsWindow);
    }

    public override bool HasPendingChanges()
    {
      return base.HasPendingChanges() || _pendingCharmsBars.Count > 0 || _pendingCharmsWindows.Count > 0;
    }

    public override void Invalidate()
    {
      // Single properties commit first, then charms bars, then charms windows, which fixes the
      // order of PropertyChanged notifications.
      base.Invalidate();
      InvalidateCharmsBars();
      InvalidateCharmsWindows();
    }

    /// <summary>
    /// Merges staged windows into committed ones and raises one notification per handle it touches.
    /// With nothing staged, every active known window is deactivated. Otherwise staged handles are
    /// added or have Active copied, and known handles missing from the stage are deactivated.
    /// Example: known {A active, B active} and staged {A active, C active} leave A unchanged, add C
    /// and deactivate B, so events fire for C and then B.
    /// </summary>
    private void Invalidate(IDictionary<IntPtr, ExplorerWindow> windows, IDictionary<IntPtr, ExplorerWindow> pendingWindows, Func<IntPtr, string> toString)
    {
      if (pendingWindows.Count == 0 && windows.Count == 0) return;

      if (windows.Count > 0)
      {
        if (pendingWindows.Count == 0)
        {
          foreach (var window in windows.Values)
          {
            if (window.Active)
            {
              window.Active = false;
              OnPropertyChanged(toString(window.WindowHandle));
            }
          }
        }
        else
        {
          foreach (var window in pendingWindows.Values)
          {
            if (windows.ContainsKey(window.WindowHandle))
            {
              if (windows[window.WindowHandle].Active != window.Active)
              {
                windows[window.WindowHandle].Active = window.Active;
                OnPropertyChanged(toString(window.WindowHandle));
              }
            }
            else
            {
              windows.Add(window.WindowHandle, window);
              OnPropertyChanged(toString(window.WindowHandle));
            }
          }

          foreach (var window in windows.Values)
            if (!pendingWindows.ContainsKey(window.WindowHandle))
              if (window.Active)
              {
                window.Active = false;
                OnPropertyChanged(toString(window.WindowHandle));
              }

          pendingWindows.Clear();
        }
      }
      else if (pendingWindows.Count > 0)
      {
        foreach (var window in pendingWindows.Values)
        {
          windows.Add(window.WindowHandle, window);
          OnPropertyChanged(toString(window.WindowHandle));
        }
        pendingWindows.Clear();
      }

    }

    private void InvalidateCharmsBars()
    {
      // Notification names are "CharmsBar_" plus the handle in decimal, for example
      // "CharmsBar_65552", which GetCharmsBar parses back.
      Invalidate(_charmsBars, _pendingCharmsBars, p => string.Format("CharmsBar_{0}", p));
    }

    private void InvalidateCharmsWindows()
    {
      Invalidate(_charmsWindows, _pendingCharmsWindows, p => string.Format("CharmsWindow_{0}", p));
    }

    public ExplorerWindow GetCharmsBar(string propertyName)
    {
      // Reads the text after the first underscore as a decimal Int32 handle and returns the
      // committed entry; a handle not yet committed throws KeyNotFoundException.
      var hwndRaw = propertyName.Split('_')[1];
      var hwnd = new IntPtr(int.Parse(hwndRaw));
      return _charmsBars[hwnd];
    }

    public ExplorerWindow GetCharmsWindow(string propertyName)
    {
      var hwndRaw = propertyName.Split('_')[1];
      var hwnd = new IntPtr(int.Parse(hwndRaw));
      return _charmsWindows[hwnd];
    }

    /// <summary>
    /// Only an active first value raises, so the inactive default windows staged on the first scan
    /// are committed silently.
    /// </summary>
    protected override bool RaiseChangedOnInit(object value)
    {
      // For a nicer look, we do not notify that the user is interacting with the explorer on init.
      return ((ExplorerWindow)value).Active;
    }
  }
}
