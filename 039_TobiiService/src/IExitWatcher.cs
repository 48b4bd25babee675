using System;

namespace Tobii.Service
{
    /// <summary>
    /// Exit and Enabled are separate flags, each with its own change event.
    /// </summary>
    internal interface IExitWatcher
    {
        event EventHandler ExitChanged;

        bool Exit { get; }

        event EventHandler EnabledChanged;

        bool Enabled { get; }

        /// <summary>
        /// Start watching exit flag changes.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop watching exit flag changes.
        /// </summary>
        void Stop();
    }
}
