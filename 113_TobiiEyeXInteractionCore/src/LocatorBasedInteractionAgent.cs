/*
 * Routes each incoming interaction event either to an interceptor that swallows it or to the
 * interactor it names. Interceptors are kept in a sorted list and asked in turn, and the first one
 * that consumes the event ends all further handling. Otherwise the interactor id is mapped to a
 * locator id and that locator is looked up. The event then goes to the locator's own handler if
 * the locator offers one, and falls back to ApplyEvent or, failing that, to a log entry.
 * Subclasses supply the repository and per-window locator bookkeeping through the abstract
 * members.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Client.Foundation;
using Tobii.EyeX.Client.Net;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Mediation;

namespace Tobii.EyeX.Interaction.Core
{
	/// <summary>
	/// Reference interaction Agent implementation that dispatches interaction events to interactors through attached interactor locators.
	/// </summary>
	public abstract class LocatorBasedInteractionAgent : LocatorBasedInteractionAgentBase, IAgentLocatorManager, ILocatorFinder
	{
		/// <summary>
		/// Ordered by PrioritizedEventInterceptor's own comparison, and Consume walks it front to
		/// back in that order.
		/// </summary>
		private readonly List<PrioritizedEventInterceptor> _interactionEventInterceptors = new List<PrioritizedEventInterceptor>();
		public abstract void Add(InteractorRepositoryBase repository);
		public abstract void RemoveForWindowHandle(string windowHandle);
		public abstract IInteractorLocator GetLocatorForWindow(IntPtr windowHandle);

		public void AddInteractionEventInterceptor(IInteractionEventInterceptor interceptor, InteractionEventInterceptorType priority)
		{
			// Each add makes a separate entry, even for an interceptor that is already present.
			// The list is re-sorted after every add, so Consume always sees it in priority order.
			_interactionEventInterceptors.Add(new PrioritizedEventInterceptor { Interceptor = interceptor, InterceptorType = priority });
			_interactionEventInterceptors.Sort();
		}

		public void RemoveInteractionEventInterceptor(IInteractionEventInterceptor interceptor)
		{
			// Only the first matching entry is removed, so an interceptor that was added twice
			// stays registered once. An interceptor that was never added is silently ignored.
			int index = _interactionEventInterceptors.FindIndex(pi => pi.Interceptor == interceptor);
			if (index != -1)
			{
				_interactionEventInterceptors.RemoveAt(index);
			}
		}

		protected override void HandleEventOverride(IInteractionEvent @event)
		{

			// Interceptors get the first look, and a consuming one skips locator lookup, handler
			// calls and logging entirely.
			if (Consume(@event))
			{
				return;
			}

			var interactorId = @event.InteractorId;

			var locatorId = GetLocatorIdFromInteractorId(interactorId);
            
            IInteractorLocator locator;

			if (TryGetLocator(locatorId, out locator))
			{
				IInteractor interactor;
				// The lookup result is not checked. If the locator cannot find the id, interactor
				// stays null, which selects the id-only handler overload and later the info log
				// instead of ApplyEvent.
				locator.TryFindInteractor(out interactor, interactorId);

				var handled = false;
                // This is null when the locator does not implement
                // IInteractionEventHandlerProvider, which leaves handled false so the default path
                // runs.
                var handler = InteractionEventHandlerFromLocator(locator);
				
				if (handler != null)
				{
					if (interactor != null) // Use overload that takes the interactor instance when available
						handled = handler.HandleEvent(interactor, @event);
					else
						handled = handler.HandleEventSink(interactorId, @event); // Use overload that doesn't rely on an interactor instance
				}

				// Invoke default handler if custom handler didn't handle event
				if (!handled)
				{
					if (interactor != null)
						ApplyEvent(@event, interactor);
					else
					{
						var behaviorString = @event.BehaviorString();
						var warning = String.Format("Event not handled. Interactor '{1}' not found (locator: {2}, id: {3}). Event behaviors:\r\n{0}", behaviorString, interactorId, locator, locator.Id);
						this.LogInfo(warning);
					}
				}
			}
			else
			{
				var behaviorString = @event.BehaviorString();
				// A missing locator is logged as a warning, while a missing interactor under a
				// known locator is logged only as info.
				var warning = string.Format("Event not handled. Interactor '{1}' not accessible, locator '{2}' not found. Event behaviors:\r\n{0}", behaviorString, interactorId, locatorId);
				this.LogWarning(warning);
			}
		}

		private IInteractionEventHandler InteractionEventHandlerFromLocator(IInteractorLocator locator)
		{
			var eventHandlerProvider = locator as IInteractionEventHandlerProvider;
			if (eventHandlerProvider != null)
			{
				var handler = eventHandlerProvider.InteractionEventHandler;
               return handler;
			}
            
		    return null;
		}

		private bool Consume(IInteractionEvent @event)
		{
			for (var i = 0; i < _interactionEventInterceptors.Count; ++i)
			{
				if (_interactionEventInterceptors[i].Interceptor.Consume(@event))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Explicit implementation, so callers holding the interface reach the base class lookup.
		/// </summary>
		IInteractor IAgentLocatorManager.FindInteractor(string interactorId)
		{
			return base.FindInteractor(interactorId);
		}
	}
}
