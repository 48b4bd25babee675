/*
 * Supplies the event arguments and delegate type for registry monitor events; a handler can read
 * an Exception and set Stop, and each argument object keeps the monitor that created it.
 */
using System;
using System.Threading;

namespace Tobii.Service.RegistryUtil
{
    public class RegistryChangeEventArgs : EventArgs
    {
        bool _stop;
        Exception _exception;

        /// <summary>
        /// The constructor is internal, so only code inside this assembly can create these
        /// arguments.
        /// </summary>
        internal RegistryChangeEventArgs(RegistryChangeMonitor monitor)
        {
            _monitor = monitor;
        }

        RegistryChangeMonitor _monitor;
        internal RegistryChangeMonitor Monitor => _monitor;

        public Exception Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }

        public bool Stop
        {
            get { return _stop; }
            set { _stop = value; }
        }

    }
    public delegate void RegistryChangeHandler(object sender, RegistryChangeEventArgs e);
}
