/*
 * Contract for a disposable registry watcher that can be started and stopped and raises Changed
 * and Error events.
 */
using System;

namespace Tobii.Tech.NETCommon.Registry
{
    public delegate void RegistryChangeHandler(object sender, RegistryChangeEventArgs e);

    public interface IRegistryMonitor : IDisposable
    {
        bool Monitoring { get; }
        event RegistryChangeHandler Changed;
        event RegistryChangeHandler Error;
        void Start();
        void Stop();
    }
}
