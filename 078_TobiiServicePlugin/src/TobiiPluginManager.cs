/*
 * Runs the plugin lifecycle. Init stores a handle. SetupAllPlugins fetches plugins from the
 * provider once, initializes each with that handle, and keeps only those that succeed. It then
 * routes their log, message and statistics events back into this manager. Start, stop and
 * broadcast act only on the kept plugins, and each catches exceptions per plugin so that one
 * failure does not skip the rest. A message raised by any kept plugin is broadcast to every kept
 * plugin, the sender included.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Service.Plugin.Interface;

namespace Tobii.Service.Plugin
{
    public class TobiiPluginManager : ITobiiPluginManager
    {
        private readonly ITobiiExtensionsProvider _tobiiExtensionsProvider;
        /// <summary>
        /// Doubles as the "already set up" marker checked by SetupAllPlugins.
        /// </summary>
        private List<ITobiiServicePlugin> _availablePlugins;
        /// <summary>
        /// Per instance, so every manager records through the recorder passed to its own
        /// constructor.
        /// </summary>
        private IRecordStatistics _statisticsRecorder;
        private IntPtr _serviceHandle;
        /// <summary>
        /// Holds only the plugins whose Init succeeded. ConcurrentBag does not promise to enumerate
        /// in insertion order, so start and stop order may differ from discovery order.
        /// </summary>
        private readonly ConcurrentBag<ITobiiServicePlugin> _plugins;

        public TobiiPluginManager(ITobiiExtensionsProvider tobiiExtensionsProvider, IRecordStatistics statisticsRecorder)
        {
            _tobiiExtensionsProvider = tobiiExtensionsProvider;
            _statisticsRecorder = statisticsRecorder;
            _plugins = new ConcurrentBag<ITobiiServicePlugin>();
        }

        /// <summary>
        /// Must run before SetupAllPlugins; otherwise plugins are initialized with IntPtr.Zero.
        /// </summary>
        public void Init(IntPtr serviceHandle)
        {
            _serviceHandle = serviceHandle;
        }

        public void SetupAllPlugins()
        {
            // A second call returns here, so plugins are not initialized twice and event handlers
            // are not attached twice.
            if(_availablePlugins != null)
            {
                return;
            }
            _availablePlugins = _tobiiExtensionsProvider.Plugins;

            foreach (var plugin in _availablePlugins)
            {
                this.LogInfo($"Tobii Service loaded plugin \"{plugin.Name}\"");

                try
                {
                    // A plugin is added to _plugins only if Init returns without throwing.
                    plugin.Init(_serviceHandle);
                    _plugins.Add(plugin);
                    this.LogInfo($"Tobii Service successfully initialized plugin \"{plugin.Name}\"");
                }
                catch (Exception e)
                {
                    this.LogError($"Tobii Service failed to initialize \"{plugin.Name}\", skipping.", e);
                }
            }

            // Handlers are attached only to successfully initialized plugins.
            foreach (var p in _plugins)
            {
                p.LogInfoMessageAvailable += (sender, message) => LogInfo((ITobiiServicePlugin)sender, message);
                p.LogWarningMessageAvailable += (sender, message) => LogWarning((ITobiiServicePlugin)sender, message);
                p.LogErrorMessageAvailable += (sender, message) => LogError((ITobiiServicePlugin)sender, message);
                p.LogDebugMessageAvailable += (sender, message) => LogDebug((ITobiiServicePlugin)sender, message);
                // The broadcast runs inline in the raising plugin's event call and also delivers
                // to that sender.
                p.MessageAvailable += (sender, message) => { BroadcastMessage(message); };
                // The arguments are copied into an array to fit Record's parameter.
                p.StatisticsRecordAvailable += (sender, record) => { _statisticsRecorder.Record(record.Key, record.Arguments.ToArray()); };
            }

            // For example, if 3 plugins are discovered and 1 throws in Init, this logs "loaded 2
            // out of 3".
            this.LogInfo($"Tobii Service loaded {_plugins.Count} out of {_availablePlugins.Count} plugin modules");

        }

        public void StartAllPlugins()
        {
            foreach (var plugin in _plugins)
            {
                try
                {
                    // The returned task is not awaited. Only exceptions thrown before StartAsync
                    // returns reach the catch, and "started" means only that the call returned.
                    plugin.StartAsync();
                    this.LogInfo($"Tobii Service started plugin \"{plugin.Name}\"");
                }
                catch (Exception e)
                {
                    this.LogError($"Tobii Service failed to start plugin \"{plugin.Name}\" due to an exception", e);
                }
            }
        }

        public void StopAllPlugins()
        {
            foreach (var plugin in _plugins)
            {
                try
                {
                    plugin.Stop();
                    this.LogInfo($"Tobii Service stopped plugin \"{plugin.Name}\"");
                }
                catch (Exception e)
                {
                    this.LogError($"Tobii Service failed to stop plugin \"{plugin.Name}\" due to an exception",e);
                }
            }
        }

        public void BroadcastMessage(ITobiiServiceMessage message)
        {
            // Each plugin's failure is logged and the loop continues with the rest.
            foreach (var p in _plugins)
            {
                try
                {
                    p.ReceiveMessage(message);
                }
                catch (Exception e)
                {
                    this.LogError($"Tobii Service failed to broadcast message of type {message.MessageType} to plugin \"{p.Name}\" due to an exception.", e);
                }
            }
        }

        /// <summary>
        /// Prefixes the plugin name, so "ready" from plugin "Calib" is logged as "Calib: ready".
        /// </summary>
        private void LogInfo(ITobiiServicePlugin sender, string message)
        {
            this.LogInfo($"{sender.Name}: {message}");
        }

        private void LogWarning(ITobiiServicePlugin sender, string message)
        {
            this.LogWarning($"{sender.Name}: {message}");
        }

        private void LogError(ITobiiServicePlugin sender, string message)
        {
            this.LogError($"{sender.Name}: {message}");
        }

        private void LogDebug(ITobiiServicePlugin sender, string message)
        {
            this.LogDebug($"{sender.Name}: {message}");
        }
    }
}
