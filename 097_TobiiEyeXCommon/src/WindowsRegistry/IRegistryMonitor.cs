/*
 * Contract for a disposable registry watcher that callers start and stop, reporting changes and
 * errors through events.
 */
using System;

namespace Tobii.EyeX.Common.WindowsRegistry
{
    public delegate void RegistryChangeHandler(object sender, RegistryChangeEventArgs e);

    public interface IRegistryMonitor : IDisposable
    {
        event RegistryChangeHandler Changed;
        event RegistryChangeHandler Error;
        bool Monitoring { get; }
        void Start();
        void Stop();
    }
}
