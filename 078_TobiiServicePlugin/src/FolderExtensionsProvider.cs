/*
 * Finds plugin implementations in a folder the first time Plugins is read. MEF composition fills
 * the import field from a catalog that admits only assemblies signed with the running assembly's
 * own public key. Errors during discovery are written to the Windows event log and are not
 * rethrown. While the field stays null, each read of Plugins runs discovery again.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Reflection;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Service.Plugin.Interface;

namespace Tobii.Service.Plugin
{
    public class FolderExtensionsProvider : ITobiiExtensionsProvider
    {
        /// <summary>
        /// ComposeParts fills this with every ITobiiServicePlugin export that the catalog admits.
        /// </summary>
        [ImportMany] 
        private List<ITobiiServicePlugin> _plugins;

        public List<ITobiiServicePlugin> Plugins
        {
            get
            {
                // Null means discovery has not run yet, or has not assigned the list.
                if (_plugins == null)
                {
                    FindPlugins();
                }
                return _plugins;
            }
        }

        private readonly string _pluginPath;

        public FolderExtensionsProvider(string pluginPath)
        {
            _pluginPath = pluginPath;
        }

        private void FindPlugins()
        {
            this.LogInfo($"Tobii Service: Looking for plugin dlls in: {_pluginPath}");
            try
            {
                // Only load the plugins if you can verify 
                // them signed with the trusted public key.
                byte[] ourTrustedPublicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
                // The catalog scans _pluginPath once, at construction, so files added later are
                // not picked up by this container.
                CompositionContainer container = new CompositionContainer(new StrongNameCatalog(_pluginPath, ourTrustedPublicKey));
                container.ComposeParts(this);
            }
            catch (System.Exception ex)
            {
                // The exception is swallowed after logging under the source "Tobii Service", so
                // the caller receives whatever the field holds.
                EventLog.WriteEntry("Tobii Service", "FAILED TO LOAD PLUGINS " + ex.Message, EventLogEntryType.Error);

                // When there is an inner exception, its message is written as a separate entry.
                if (ex.InnerException != null)
                {
                    EventLog.WriteEntry("Tobii Service", "FAILED TO LOAD PLUGINS " + ex.InnerException.Message, EventLogEntryType.Error);
                }
            }
        }
    }
}
