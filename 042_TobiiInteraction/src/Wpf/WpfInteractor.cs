using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// The interactor of a WPF element. Its bounds, window id and visibility are read from the
    /// element when a query reaches it; behavior events are turned into the routed events and
    /// attached properties of <see cref="Behaviors"/> and the event effects of the agent, on the
    /// element's thread.
    /// </summary>
    public class WpfInteractor : CachedBoundsInteractor
    {
        private readonly WeakReference<FrameworkElement> _element;
        private readonly Dictionary<string, bool> _enabledEventEffects;
        private bool _isEventEffectsEnabled = true;
        private bool _isBound;
        private AutoPanner _autoPanner;

        public WpfInteractor(FrameworkElement element, string id = null)
            : base(Rectangle.Empty, id)
        {
            _element = new WeakReference<FrameworkElement>(element);
            _enabledEventEffects = Wpf.Behaviors.Agent?.GetEnabledEventEffects() ?? new Dictionary<string, bool>();

            Observe<GazeAwareBehavior>(
                new BehaviorEventSubscription<HasGazeChangedEventArgs>(this, GazeAwareBehavior.HasGazeChangedToken, Wpf.Behaviors.HasGazeChangedEvent, args =>
                {
                    Element?.SetHasGaze(args.HasGaze);
                    Element?.RaiseEvent(new HasGazeChangedRoutedEventArgs(args.HasGaze, this));
                }));
            Observe<ActivatableBehavior>(
                new BehaviorEventSubscription<BehaviorEventArgs>(this, ActivatableBehavior.ActivatedToken, Wpf.Behaviors.ActivatedEvent, args =>
                {
                    Element?.RaiseEvent(new ActivationRoutedEventArgs(this));
                    RunEventEffects(ActivatableBehavior.ActivatedToken, args);
                }),
                new BehaviorEventSubscription<ActivationFocusChangedEventArgs>(this, ActivatableBehavior.ActivationFocusChangedToken, Wpf.Behaviors.ActivationFocusChangedEvent, args =>
                {
                    Element?.SetHasTentativeActivationFocus(args.HasTentativeActivationFocus);
                    Element?.SetHasActivationFocus(args.HasActivationFocus);
                    Element?.RaiseEvent(new ActivationFocusChangedRoutedEventArgs(args.HasTentativeActivationFocus, args.HasActivationFocus, this));
                }));
            Observe<PannableBehavior>(
                new BehaviorEventSubscription<PanEventArgs>(this, PannableBehavior.PanToken, Wpf.Behaviors.PanningPanEvent, args =>
                {
                    Element?.RaiseEvent(new PanRoutedEventArgs(args.VelocityX, args.VelocityY, this));
                    GetAutoPanner(PannableBehavior.PanToken)?.StartContinuousPanning(new Point(args.VelocityX, args.VelocityY));
                }),
                new BehaviorEventSubscription<StepEventArgs>(this, PannableBehavior.StepToken, Wpf.Behaviors.PanningStepEvent, args =>
                {
                    Element?.RaiseEvent(new StepRoutedEventArgs(args.X, args.Y, args.Duration, this));
                    // The engine gives the step duration in seconds.
                    GetAutoPanner(PannableBehavior.StepToken)?.PanInstantly(new Point(args.X, args.Y), (int)(args.Duration * 1000));
                }));

            element.Loaded += OnLoaded;
            element.Unloaded += OnUnloaded;
            if (element.IsLoaded)
            {
                Bind();
            }
        }

        /// <summary>
        /// The element, or null once it has been collected.
        /// </summary>
        public FrameworkElement Element
        {
            get
            {
                FrameworkElement element;
                return _element.TryGetTarget(out element) ? element : null;
            }
        }

        /// <summary>
        /// The top-level element (window) the element was in when it was last loaded.
        /// </summary>
        public FrameworkElement TopLevelElement { get; private set; }

        public void EnableActivatableEventEffect() { SetEventEffectsEnabled(true, ActivatableBehavior.ActivatedToken); }
        public void DisableActivatableEventEffect() { SetEventEffectsEnabled(false, ActivatableBehavior.ActivatedToken); }
        public void EnablePanEventEffect() { SetEventEffectsEnabled(true, PannableBehavior.PanToken, PannableBehavior.StepToken); }
        public void DisablePanEventEffect() { SetEventEffectsEnabled(false, PannableBehavior.PanToken, PannableBehavior.StepToken); }
        public void EnableEventEffects() { _isEventEffectsEnabled = true; }
        public void DisableEventEffects() { _isEventEffectsEnabled = false; }

        /// <summary>
        /// Runs the action on the element's thread; does nothing once the element is gone.
        /// </summary>
        public Task InvokeOnElementAsync(Action action)
        {
            var element = Element;
            return element == null ? Task.FromResult(0) : element.Dispatcher.InvokeAsync(action).Task;
        }

        internal void SetIsDeleted(bool isDeleted)
        {
            ((ICachedBoundsInteractor)this).SetIsDeleted(isDeleted);
        }

        internal void UpdateParentIdAndZ(string parentId, int z)
        {
            ParentId = parentId;
            Z = z;
        }

        /// <summary>
        /// Reads bounds and window id from the element; called on the element's thread. An element
        /// that is gone or not visible gets empty bounds, which are sent as disabled.
        /// </summary>
        internal void Update()
        {
            var element = Element;
            if (element == null || !element.IsVisible)
            {
                SetCachedBounds(Rectangle.Empty);
                return;
            }

            var boundsProvider = Wpf.Behaviors.Agent == null ? null : GetTypes(element.GetType())
                .Select(type => Wpf.Behaviors.Agent.FindElementBoundsProvider(type))
                .FirstOrDefault(provider => provider != null);
            var bounds = boundsProvider != null ? boundsProvider.GetBounds(element) : element.GetContentBounds();
            SetCachedBounds(bounds.IsEmpty ? Rectangle.Empty : new Rectangle(bounds));

            var windowHandle = element.GetWindowHandle();
            if (windowHandle != IntPtr.Zero)
            {
                WindowId = ((uint)windowHandle.ToInt32()).ToString();
            }
        }

        /// <summary>
        /// Detaches the interactor from its element at once.
        /// </summary>
        internal void Remove()
        {
            Unbind();
            _autoPanner?.Dispose();
            var element = Element;
            if (element == null)
            {
                return;
            }

            element.Loaded -= OnLoaded;
            element.Unloaded -= OnUnloaded;
            InvokeOnElementAsync(() =>
            {
                if (element.GetInteractor() == this)
                {
                    element.SetInteractor(null);
                }
            });
        }

        private void Observe<TBehavior>(params BehaviorEventSubscription[] subscriptions)
            where TBehavior : EventHandlingBase, IBehavior
        {
            AddBehaviorObserver<TBehavior>(typeof(TBehavior), (behavior, isPresent) =>
            {
                foreach (var subscription in subscriptions)
                {
                    if (isPresent)
                    {
                        subscription.Key = behavior.AddEventHandler(subscription.EventName, subscription.Handler);
                    }
                    else
                    {
                        behavior.RemoveEventHandler(subscription.EventName, subscription.Key);
                    }
                }
            });
        }

        private void SetEventEffectsEnabled(bool isEnabled, params string[] eventNames)
        {
            foreach (var eventName in eventNames)
            {
                _enabledEventEffects[eventName] = isEnabled;
            }
        }

        private bool IsEventEffectEnabled(string eventName)
        {
            bool isEnabled;
            return _isEventEffectsEnabled && _enabledEventEffects.TryGetValue(eventName, out isEnabled) && isEnabled;
        }

        private void RunEventEffects(string eventName, object args)
        {
            var element = Element;
            if (element == null || Wpf.Behaviors.Agent == null || !IsEventEffectEnabled(eventName))
            {
                return;
            }

            foreach (var effect in Wpf.Behaviors.Agent.GetElementEventEffectsForEvent(eventName))
            {
                effect.OnEvent(element, args);
            }
        }

        /// <summary>
        /// The pan effect scrolls the element's scroll viewer; null when the effect is off or there is
        /// nothing to scroll.
        /// </summary>
        private AutoPanner GetAutoPanner(string eventName)
        {
            if (!IsEventEffectEnabled(eventName) || Element == null)
            {
                return null;
            }

            return _autoPanner ?? (_autoPanner = AutoPanner.CreateIfPossible(Element));
        }

        private static IEnumerable<Type> GetTypes(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                yield return type;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Bind();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unbind();
        }

        private void Bind()
        {
            TopLevelElement = Element?.GetTopLevelElement();
            if (TopLevelElement == null || Wpf.Behaviors.Agent == null)
            {
                return;
            }

            Wpf.Behaviors.Agent.NotifyInteractorBound(this);
            _isBound = true;
        }

        private void Unbind()
        {
            if (!_isBound)
            {
                return;
            }

            _isBound = false;
            Wpf.Behaviors.Agent?.NotifyInteractorUnbound(this);
        }
    }
}
