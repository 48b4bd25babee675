/*
 * Contract for a disposable registry watcher that raises Changed or Error events between Start and
 * Stop.
 */
using System;

namespace Tobii.Service.RegistryUtil
{
    public interface IRegistryMonitor : IDisposable
    {
        bool Monitoring { get; }

        event RegistryChangeHandler Changed;
        event RegistryChangeHandler Error;

        void Start();
        void Stop();
    }
}
