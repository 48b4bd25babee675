/*
 * Tracks whether the user session is locked or active, raising the new bool on each change, and
 * signals session ending; it is disposable.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Windows
{
    public interface ISessionWatcher : IDisposable
    {
        event EventHandler<bool> SessionIsLockedChanged;
        event EventHandler<bool> SessionIsActiveChanged;
        event EventHandler SessionEnding;
        bool SessionIsLocked { get;  }
        bool SessionIsActive { get; }
    }
}
