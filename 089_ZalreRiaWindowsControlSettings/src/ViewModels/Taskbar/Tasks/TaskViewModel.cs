/*
 * Holds a task's id and visibility flag for binding. Setting IsVisible to a new value updates the
 * field and raises the property notification, then IsVisibleChanged; setting the same value raises
 * nothing.
 */
using System;
using ZalreRia.SharedComponents.ViewModel;
using ZalreRia.SharedComponents.Extensions;

namespace ZalreRia.WindowsControl.Settings.ViewModels.Taskbar.Tasks
{
    public class TaskViewModel : PropertyChangedBase
    {
        public TaskViewModel(string id)
        {
            Id = id;
        }

        public event EventHandler<EventArgs> IsVisibleChanged;

        public string Id { get; private set; }

        bool _isVisible;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged(() => IsVisible);
                    IsVisibleChanged.Raise(this, EventArgs.Empty);
                }
            }
        }
    }
}
