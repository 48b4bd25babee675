/*
 * Holds the user name for the mouse source, starting with a fixed label, and raises
 * CurrentUserNameChanged only when a set assigns a different string; assigning the current value
 * again raises nothing.
 */
using ZalreRia.SharedComponents.Extensions;

namespace Tobii.GazeViewer.InputMethods.MouseTracking
{
    using Common;
    using System;

    public sealed class MouseUserNameProvider : IUserNameProvider
    {
        string _currentUserName = "Mouse Tracking";
   
        public event EventHandler<CurrentUserNameChangedEventArgs> CurrentUserNameChanged;

        public string CurrentUserName
        {
            get { return _currentUserName; }
            set
            {
                if (_currentUserName != value)
                {
                    _currentUserName = value;
                    CurrentUserNameChanged.Raise(this, new CurrentUserNameChangedEventArgs(_currentUserName));
                }
            }
        }

    }
}
