/*
 * Supplies the plugin instances that a plugin manager reads during setup.
 */
using System.Collections.Generic;
using Tobii.Service.Plugin.Interface;

namespace Tobii.Service.Plugin
{
    public interface ITobiiExtensionsProvider
    {
        List<ITobiiServicePlugin> Plugins { get; }
    }
}
