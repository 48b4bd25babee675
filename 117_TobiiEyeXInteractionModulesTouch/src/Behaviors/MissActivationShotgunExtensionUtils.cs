/*
 * Maps a set of window handles to the locators that find their interactors, and keeps only the
 * rect-based ones.
 */
using System.Linq;
using Tobii.EyeX.Client.Foundation;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    internal static class MissActivationShotgunExtensionUtils
    {
        internal static System.Collections.Generic.IEnumerable<IRectBasedInteractorLocator> GetRectBasedInteractorLocators(this ILocatorFinder instance, System.Collections.Generic.IEnumerable<System.IntPtr> forWindows)
        {
            // Nulls are dropped and equal locators are removed, so a locator shared by several
            // windows is returned once; the query runs lazily when it is enumerated.
            return
                (from IInteractorLocator locator in forWindows.Select(instance.GetLocatorForWindow)
                 where locator is IRectBasedInteractorLocator
                 select locator).OfType<IRectBasedInteractorLocator>()
                    .Where(l => l != null)
                    .Distinct();
        }
    }
}
