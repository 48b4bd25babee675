/*
 * A plugin lifecycle contract: store the service handle, then set up, start and stop plugins, and
 * broadcast messages to them.
 */
using System;
using Tobii.Service.Plugin.Interface;

namespace Tobii.Service.Plugin
{
    public interface ITobiiPluginManager
    {
        void Init(IntPtr serviceHandle);
        void SetupAllPlugins();
        void StartAllPlugins();
        void StopAllPlugins();
        void BroadcastMessage(ITobiiServiceMessage message);
    }
}
