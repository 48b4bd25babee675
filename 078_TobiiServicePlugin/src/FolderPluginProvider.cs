/*
 * Lazily gathers service plugins from a folder using MEF composition. The first read of Plugins
 * builds a StrongNameCatalog over the folder, keyed with this assembly's public key. It then
 * composes this object so the import field gets filled, and caches that list for later reads.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition;
using System.Reflection;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Service.Plugin.Interface;

namespace Tobii.Service.Plugin
{
    public interface ITobiiPluginProvider
    {
        List<ITobiiServicePlugin> Plugins { get; }
    }

    // accumulates plugins folder-wise
    public class FolderPluginProvider : ITobiiPluginProvider
    {
        private readonly string _pluginPath;
        /// <summary>
        /// Populated only by ComposeParts with every matching export; it stays null until Plugins
        /// is first read.
        /// </summary>
        [ImportMany] private List<ITobiiServicePlugin> _plugins;
        private bool _hasLoaded = false;

        public List<ITobiiServicePlugin> Plugins
        {
            get
            {
                if (!_hasLoaded)
                {
                    // The executing assembly's public key is the only key handed to the catalog.
                    var token = Assembly.GetExecutingAssembly().GetName().GetPublicKey();


                    var container = new CompositionContainer(new StrongNameCatalog(_pluginPath, new[] { token }));
                    // Fills the ImportMany field on this instance.
                    container.ComposeParts(this);
                    // Later reads skip composition and return the same list.
                    _hasLoaded = true;
                }

                return _plugins;
            }
        }

        public FolderPluginProvider(string pluginPath)
        {
            this.LogInfo($"Tobii Service: Looking for plugin dlls in: {pluginPath}");
            _pluginPath = pluginPath;
        }
    }
}
