/*
 * Event data that carries the monitor passed to its constructor, plus a settable Exception and
 * Stop flag. Exception starts null and Stop starts false until someone sets them.
 */
using System;

namespace Tobii.EyeX.Common.WindowsRegistry
{
    public class RegistryChangeEventArgs : EventArgs
    {
        private bool _stop;

        private Exception _exception;

        private RegistryChangeMonitor _monitor;

        public RegistryChangeEventArgs(RegistryChangeMonitor monitor)
        {
            _monitor = monitor;
        }

        public RegistryChangeMonitor Monitor
        {
            get { return _monitor; }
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
