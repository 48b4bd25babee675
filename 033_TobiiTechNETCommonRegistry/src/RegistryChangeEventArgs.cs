/*
 * Carries the raising monitor to change and error handlers, plus two settable fields. Exception
 * carries a failure, and Stop is a flag a handler can set.
 */
using System;

namespace Tobii.Tech.NETCommon.Registry
{
    public class RegistryChangeEventArgs : EventArgs
    {
        private bool _stop;

        private Exception _exception;

        private RegistryChangeMonitor _monitor;

        /// <summary>
        /// Monitor is fixed here and has no setter, unlike Exception and Stop.
        /// </summary>
        public RegistryChangeEventArgs(RegistryChangeMonitor monitor)
        {
            _monitor = monitor;
        }

        public RegistryChangeMonitor Monitor
        {
            get
            {
                return _monitor;
            }
        }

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
}
