using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// The interactor agent of the WPF elements that use <see cref="Behaviors"/>: it creates their
    /// interactors through the provider, answers queries with the elements under the query bounds,
    /// and holds the element bounds providers and event effects. The agent created last serves
    /// the attached properties.
    /// </summary>
    public class WpfInteractorAgent<TWpfInteractor> : ProviderInteractorAgent<WpfInteractorProvider<TWpfInteractor>>, IWpfInteractorAgent, IWpfInteractorAgentXaml
        where TWpfInteractor : WpfInteractor
    {
        private readonly List<IElementBoundsProvider> _elementBoundsProviders = new List<IElementBoundsProvider>
        {
            new FrameworkElementBoundsProvider(),
            new ExpanderBoundsProvider()
        };

        private readonly Dictionary<string, IElementEventEffect[]> _elementEventEffects = new Dictionary<string, IElementEventEffect[]>
        {
            {
                ActivatableBehavior.ActivatedToken, new IElementEventEffect[]
                {
                    new ActivatableButtonClickEffect(),
                    new ActivatableComboBoxDropDownEffect(),
                    new ActivatableExpanderToggleEffect(),
                    new ActivatableListBoxItemSelectEffect(),
                    new ActivatableMenuItemClickEffect(),
                    new ActivatableTabItemSelectEffect()
                }
            }
        };

        public WpfInteractorAgent(string agentId, WpfInteractorProvider<TWpfInteractor> provider, IHost host)
            : base(agentId, provider)
        {
            Behaviors.Agent = this;
            Behaviors.AgentXaml = this;
        }

        public TWpfInteractor FindInteractor(FrameworkElement element)
        {
            return Provider.FindInteractor(element);
        }

        public TWpfInteractor AddInteractorFor(FrameworkElement element)
        {
            var interactor = Provider.CreateInteractor(element, this);
            element.SetInteractor(interactor);
            return interactor;
        }

        /// <summary>
        /// Deletes the element's interactor, if it has one.
        /// </summary>
        public void RemoveInteractor(FrameworkElement element)
        {
            Provider.RemoveInteractor(element);
        }

        WpfInteractor IWpfInteractorAgentXaml.FindInteractor(FrameworkElement element)
        {
            return FindInteractor(element);
        }

        WpfInteractor IWpfInteractorAgentXaml.AddInteractorFor(FrameworkElement element)
        {
            return AddInteractorFor(element);
        }

        void IWpfInteractorAgent.NotifyInteractorBound(WpfInteractor wpfInteractor)
        {
            var interactor = wpfInteractor as TWpfInteractor;
            if (interactor != null)
            {
                Provider.NotifyInteractorBound(interactor);
            }
        }

        void IWpfInteractorAgent.NotifyInteractorUnbound(WpfInteractor wpfInteractor)
        {
            var interactor = wpfInteractor as TWpfInteractor;
            if (interactor != null)
            {
                Provider.NotifyInteractorUnbound(interactor);
            }
        }

        IElementBoundsProvider IWpfInteractorAgent.FindElementBoundsProvider(Type elementType)
        {
            return _elementBoundsProviders.Where(provider => provider.ElementType == elementType)
                                          .OrderByDescending(provider => provider.Precedense)
                                          .FirstOrDefault();
        }

        Dictionary<string, bool> IWpfInteractorAgent.GetEnabledEventEffects()
        {
            return new Dictionary<string, bool>
            {
                { ActivatableBehavior.ActivatedToken, true },
                { PannableBehavior.PanToken, true },
                { PannableBehavior.StepToken, true }
            };
        }

        IEnumerable<IElementEventEffect> IWpfInteractorAgent.GetElementEventEffectsForEvent(string eventName)
        {
            IElementEventEffect[] effects;
            return _elementEventEffects.TryGetValue(eventName, out effects) ? effects : Enumerable.Empty<IElementEventEffect>();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Provider.Dispose();
                if (Behaviors.Agent == this)
                {
                    Behaviors.Agent = null;
                    Behaviors.AgentXaml = null;
                }
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The agent of plain <see cref="WpfInteractor"/>s.
    /// </summary>
    public class WpfInteractorAgent : WpfInteractorAgent<WpfInteractor>
    {
        public WpfInteractorAgent(string agentId, WpfInteractorProvider provider, IHost host)
            : base(agentId, provider, host)
        {
        }
    }
}
