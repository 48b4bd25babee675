using System;

namespace Tobii.Tech.NETCommon.Processes
{
    /// <summary>
    /// A queue that runs the added actions one after another on a thread of its own.
    /// </summary>
    public interface IActionQueue
    {
        void Init();

        void Add(Action action);

        void Reset();

        /// <summary>
        /// Throws when called from another thread than the one that runs the queued actions.
        /// </summary>
        void CheckIfCurrentThreadEqualsExecThread();
    }
}
