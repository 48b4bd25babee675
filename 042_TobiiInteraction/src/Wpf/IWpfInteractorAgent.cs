/*
 * Internal services of a WPF agent: interactors report when they are bound or unbound, element
 * types map to a bounds provider, and event effects are listed by enabled state or looked up by
 * event name.
 */
using System.Collections.Generic;
using System.Windows;

namespace Tobii.Interaction.Wpf
{
    internal interface IWpfInteractorAgent
    {
        void NotifyInteractorBound(WpfInteractor wpfInteractor);
        void NotifyInteractorUnbound(WpfInteractor wpfInteractor);

        IElementBoundsProvider FindElementBoundsProvider(System.Type elementType);

        Dictionary<string, bool> GetEnabledEventEffects();
        IEnumerable<IElementEventEffect> GetElementEventEffectsForEvent(string eventName);
    }
}
