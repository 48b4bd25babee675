/*
 * Exported through MEF as ISpecificExtensionsLoader; Load and Unload do nothing, so composition
 * finds a loader with no extension-specific work.
 */
using System.ComponentModel.Composition;
using Tobii.EyeX.Core;
using Tobii.EyeX.Extension2.Common.Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Extension2
{
    [Export(typeof(ISpecificExtensionsLoader))]
    public class SpecificExtensionsLoader : ISpecificExtensionsLoader
    {
        public void Load()
        {
        }

        public void Unload()
        {
        }
    }
}
