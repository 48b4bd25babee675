namespace Tobii.GazeViewer.Common
{
    using System;

    /// <summary>
    /// The name of the user whose gaze is recorded.
    /// </summary>
    public interface IUserNameProvider
    {
        event EventHandler<CurrentUserNameChangedEventArgs> CurrentUserNameChanged;

        string CurrentUserName { get; }
    }

    public class CurrentUserNameChangedEventArgs : EventArgs
    {
        public CurrentUserNameChangedEventArgs(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; private set; }
    }
}
