/*
 * Detects whether this is the first running instance by creating a named mutex with initial
 * ownership. The out flag records whether the mutex was newly created. The default name is the
 * current process name, with a Global\ prefix unless isGlobal is false. Disposing closes the mutex
 * handle.
 */
namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Tobii.Tech.NETCommon.ClrExtensions;

    public class SingleInstanceApplicationMutex : DisposableBase
    {
        public SingleInstanceApplicationMutex(bool isGlobal = true)
            : this(GetApplicationMutex(), isGlobal)
        { }

        public SingleInstanceApplicationMutex(string applicationIdentifier, bool isGlobal = true)
        {
            // The Global\ prefix puts the name in the machine-wide namespace, so instances in
            // other sessions clash as well.
            if (isGlobal)
                _mutex = new Mutex(true, "Global\\" + applicationIdentifier, out _isFirstInstance);
            else
                _mutex = new Mutex(true, applicationIdentifier, out _isFirstInstance);
        }

        public bool IsFirstInstance => _isFirstInstance;

        protected override void DisposeManagedResources()
        {
            _mutex.Dispose();
            base.DisposeManagedResources();
        }

        private static String GetApplicationMutex()
        {
            var process = Process.GetCurrentProcess();
            return process.ProcessName;
        }

        private Mutex _mutex;
        private readonly bool _isFirstInstance;
    }
}
