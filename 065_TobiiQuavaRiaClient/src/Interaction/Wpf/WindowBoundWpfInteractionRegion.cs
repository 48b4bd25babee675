/*
 * Adapts a WPF Visual into an interaction region whose settings are kept through
 * WindowBoundInteraction for the visual, and makes it a command source. Command, parameter and
 * target come from the visual's own ICommandSource values when these are non-null, and from the
 * WindowBoundInteraction values otherwise. The region watches the current command's
 * CanExecuteChanged and mirrors the result into the visual's IsEnabled. For cursor feedback it
 * resolves the owning window handle and the element's screen rectangle. Focus and activation are
 * raised as WindowBoundInteraction events on the visual before the base handling runs. Most
 * members must run on the visual's dispatcher thread.
 */
using System;
using System.ServiceModel;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Tobii.QuavaRia.Client.Win32;

namespace Tobii.QuavaRia.Client.Interaction.Wpf
{
    /// <summary>
    /// Represents an interactive region in a WPF control.
    /// </summary>
    public class WindowBoundWpfInteractionRegion : GenericInteractionRegion<WindowBoundWpfInteractionRegionIdentifier>, ICommandSource
    {
        /// <summary>
        /// RoutedCommand forwards CanExecuteChanged to CommandManager.RequerySuggested, which holds
        /// handlers only weakly. Keeping the delegate in a field keeps it alive and gives subscribe
        /// and unsubscribe the same instance.
        /// </summary>
        readonly EventHandler _canExecuteChangedHandler;

        internal WindowBoundWpfInteractionRegion(WindowBoundWpfInteractionRegionIdentifier regionIdentifier) : base(regionIdentifier)
        {
            _canExecuteChangedHandler = OnCanExecuteChanged;

            // Initialize if the region was created through rebinding.
            if (regionIdentifier != null)
            {
                var command = Command;
                if (command != null)
                {
                    // Passing the same command as both old and new removes the handler and then
                    // adds it, leaving one subscription. The next call brings IsEnabled in line
                    // with the command's current CanExecute state at once.
                    OnCommandChanged(command, command);
                    OnCanExecuteChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the region should NOT react on input triggering the <see cref="Command"/> property.
        /// </summary>
        public bool? IgnoreCommandBinding
        {
            get
            {
                ThrowIfWrongThread();
                return WindowBoundInteraction.GetIgnoreCommandBinding(this.RegionIdentifier.Visual);
            }
            set
            {
                ThrowIfWrongThread();
                WindowBoundInteraction.SetIgnoreCommandBinding(this.RegionIdentifier.Visual, value);
            }
        }

        internal bool IsInitialized { get; set; }

        public bool? CanExecuteCommand()
        {
            ThrowIfWrongThread();

            // Ignoring the binding, or having no command, yields null, which OnCanExecuteChanged
            // treats as enabled.
            if (IgnoreCommandBinding == true)
                return null;

            var command = Command;

            if (command == null)
                return null;

            var routedCommand = command as RoutedCommand;

            // Routed commands need a target to route from: the explicit CommandTarget, or else the
            // visual itself when it is an IInputElement.
            return routedCommand != null
                ? routedCommand.CanExecute(CommandParameter, CommandTarget ?? RegionIdentifier.Visual as IInputElement)
                : command.CanExecute(CommandParameter);
        }

        /// <summary>
        /// Returns null without a command, false when CanExecute refuses, and true after executing.
        /// Unlike CanExecuteCommand, it does not consult IgnoreCommandBinding.
        /// </summary>
        public bool? ExecuteCommand()
        {
            ThrowIfWrongThread();

            var command = Command;

            if (command == null)
                return null;

            var commandParameter = CommandParameter;

            var routedCommand = command as RoutedCommand;

            if (routedCommand != null)
            {
                var target = CommandTarget ?? RegionIdentifier.Visual as IInputElement;

                if (!routedCommand.CanExecute(commandParameter, target))
                    return false;

                routedCommand.Execute(commandParameter, target);
            }
            else
            {
                if (!command.CanExecute(commandParameter))
                    return false;

                command.Execute(commandParameter);
            }

            // Asks WPF to requery CanExecute, so CanExecuteChanged handlers such as
            // OnCanExecuteChanged can refresh enabled states after the execution.
            CommandManager.InvalidateRequerySuggested();
            return true;
        }

        /// <summary>
        /// Moves the CanExecuteChanged handler from the old command to the new one, so only the
        /// current command drives the visual's IsEnabled.
        /// </summary>
        internal void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            ThrowIfWrongThread();

            if (oldCommand != null)
            {
                oldCommand.CanExecuteChanged -= _canExecuteChangedHandler;
            }

            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += _canExecuteChangedHandler;
            }
        }

        // This method is very WPF specific and will need changes to work with other frameworks.
        object[] GetHandleAndRect()
        {
            IntPtr handle;

            // The handle comes from the visual's HwndSource when it has one, else from its
            // containing Window, else it is IntPtr.Zero when neither exists.
            var source = PresentationSource.FromVisual(RegionIdentifier.Visual) as HwndSource;

            if (source != null)
            {
                handle = source.Handle;
            }
            else
            {
                var window = Window.GetWindow(RegionIdentifier.Visual);

                if (window != null)
                {
                    var helper = new System.Windows.Interop.WindowInteropHelper(window);
                    handle = helper.Handle;
                }
                else
                {
                    handle = IntPtr.Zero;
                }
            }

            // Only calculate the rectangle if the FrameworkElement is loaded.
            var element = RegionIdentifier.Visual as FrameworkElement;
            // Any visual that is not a FrameworkElement throws NotSupportedException. An element
            // that is not yet loaded still returns its handle, paired with Rect.Empty.
            if (element == null)
            {
                throw new NotSupportedException("The visual associated with the identifier is not a FrameworkElement. This is not yet supported.");
            }
            else if (element.IsLoaded)
            {
                // The array holds the IntPtr handle at index 0 and the Rect at index 1, which
                // BoundingGeometry unpacks by casting.
                return new object[] { handle, GetBoundingRect(element) };
            }

            return new object[] { handle, Rect.Empty };
        }

        /// <summary>
        /// Gets a <see cref="Rect"/> describing the coordinates of the specified <see cref="FrameworkElement"/>.
        /// </summary>
        /// <param name="instance">The control to get coordinates for.</param>
        /// <returns>A <see cref="Rect"/> describing the coordinates of <paramref name="instance"/>.</returns>
        public Rect GetBoundingRect(FrameworkElement instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance", "Value must not be null.");

            ThrowIfWrongThread(instance);

            var source = PresentationSource.FromVisual(instance);

            // PointToScreen throws if the element is not connected to a presentation source.
            if (source == null)
                return Rect.Empty;

            {

                // Transforming all four corners covers rotated or flipped layouts, where the local
                // top-left corner need not map to the top-left on screen.
                var points = new[]
                             {
                                 instance.PointToScreen(new Point(0, 0)),
                                 instance.PointToScreen(new Point(instance.ActualWidth, 0)),
                                 instance.PointToScreen(new Point(0, instance.ActualHeight)),
                                 instance.PointToScreen(new Point(instance.ActualWidth, instance.ActualHeight)),
                             };

                var minPoint = points[0];

                var maxPoint = points[0];

                // Example: an unrotated element 100 wide and 50 high at screen point (10,20) has
                // corners (10,20), (110,20), (10,70) and (110,70). This gives min (10,20), max
                // (110,70), and a Rect 100 wide and 50 high.
                foreach (var point in points)
                {
                    if (point.X < minPoint.X)
                        minPoint.X = point.X;
                    else if (point.X > maxPoint.X)
                        maxPoint.X = point.X;

                    if (point.Y < minPoint.Y)
                        minPoint.Y = point.Y;
                    else if (point.Y > maxPoint.Y)
                        maxPoint.Y = point.Y;
                }

                // Rect(Point, Point) builds the axis-aligned box spanning both points.
                return new Rect(minPoint, maxPoint);
            }
        }

        void OnCanExecuteChanged(object sender, EventArgs e)
        {
            var visual = RegionIdentifier.Visual as UIElement;

            if (visual != null)
            {
                // A null result (no command, or the binding ignored) leaves the visual enabled;
                // only an explicit false disables it. Visuals that are not UIElements are left
                // untouched.
                visual.IsEnabled = CanExecuteCommand() != false;
            }
        }

        #region IInteractionRegion members

        /// <inheritdoc cref="IDynamicInteractionRegion.InvokeRequired"/>
        public override bool InvokeRequired
        {
            // CheckAccess is true only on the thread that owns the visual's Dispatcher, so
            // InvokeRequired is true on every other thread.
            get { return !RegionIdentifier.Visual.Dispatcher.CheckAccess(); }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.IsActivating"/>
        public override bool IsActivating
        {
            // This and the following settings are read and written through WindowBoundInteraction
            // for the visual; the region keeps no copy of its own.
            get { return WindowBoundInteraction.GetIsActivating(RegionIdentifier.Visual); }
            set { WindowBoundInteraction.SetIsActivating(RegionIdentifier.Visual, value); }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.Enabled"/>
        public override bool? Enabled
        {
            get
            {
                ThrowIfWrongThread();

                var uiElement = RegionIdentifier.Visual as UIElement;

                // A visual that is not a UIElement counts as disabled, so the getter then returns
                // false whatever the WindowBoundInteraction value is.
                var isEnabled = uiElement != null && uiElement.IsEnabled;

                // Example: true here with IsEnabled false gives false, while null here gives
                // IsEnabled alone, so the result is never null.
                var interactionEnabled = WindowBoundInteraction.GetIsEnabled(RegionIdentifier.Visual);

                // The dynamic property is binary "and'ed" with the WPF IsEnabled property.
                return interactionEnabled != null ? interactionEnabled & isEnabled : isEnabled;
            }
            // The setter, unlike the getter, does not check the thread. It writes only the
            // WindowBoundInteraction value and leaves the visual's IsEnabled as it is.
            set { WindowBoundInteraction.SetIsEnabled(RegionIdentifier.Visual, value); }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.DwellTime"/>
        public override TimeSpan? DwellTime
        {
            get { return WindowBoundInteraction.GetDwellTime(RegionIdentifier.Visual); }
            set { WindowBoundInteraction.SetDwellTime(RegionIdentifier.Visual, value); }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.CanActivate"/>
        public override bool? CanActivate
        {
            get { return WindowBoundInteraction.GetCanActivate(RegionIdentifier.Visual); }
            set { WindowBoundInteraction.SetCanActivate(RegionIdentifier.Visual, value); }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.ModallyExclusive"/>
        public override bool? ModallyExclusive
        {
            get { return WindowBoundInteraction.GetIsModallyExclusive(RegionIdentifier.Visual); }
            set { WindowBoundInteraction.SetIsModallyExclusive(RegionIdentifier.Visual, value); }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.HideFeedbackIndicator"/>
        public override bool? HideFeedbackIndicator
        {
            get { return WindowBoundInteraction.GetHideFeedbackIndicator(RegionIdentifier.Visual); }
            set { WindowBoundInteraction.SetHideFeedbackIndicator(RegionIdentifier.Visual, value); }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.AlwaysInteractive"/>
        public override bool? AlwaysInteractive
        {
            get { return WindowBoundInteraction.GetAlwaysInteractive(RegionIdentifier.Visual); }
            set { WindowBoundInteraction.SetAlwaysInteractive(RegionIdentifier.Visual, value); }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.ActivationMethod"/>
        public override ActivationMethod? ActivationMethod
        {
            get { return WindowBoundInteraction.GetActivationMethod(RegionIdentifier.Visual); }
            set { WindowBoundInteraction.SetActivationMethod(RegionIdentifier.Visual, value); }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.HasFocus"/>
        public override bool HasFocus
        {
            get { return WindowBoundInteraction.GetHasFocus(RegionIdentifier.Visual); }
            set { WindowBoundInteraction.SetHasFocus(RegionIdentifier.Visual, value); }
        }

        /// <inheritdoc cref="ICursorFeedback.BoundingGeometry"/>
        public override Geometry BoundingGeometry
        {
            get
            {
                ThrowIfWrongThread();
                // GetHandleAndRect throws NotSupportedException for visuals that are not
                // FrameworkElements, so this property does too.
                var handleAndRect = GetHandleAndRect();
                var handle = (IntPtr)handleAndRect[0];
                var clientRect = (Rect)handleAndRect[1];
                return RegionUtils.GetVisibleGeometry(handle, clientRect);
            }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.Invoke"/>
        public override object Invoke(Delegate method, params object[] args)
        {
            // Dispatcher.Invoke runs the delegate synchronously on the visual's dispatcher thread
            // and returns its result.
            return RegionIdentifier.Visual.Dispatcher.Invoke(method, args);
        }

        /// <inheritdoc cref="InteractionRegionBase.OnActivate"/>
        public override void OnActivate(ActivationSource source)
        {
            // The cast throws InvalidCastException when the visual is not a UIElement; the event
            // is raised before the base handling runs.
            WindowBoundInteraction.RaiseActivate((UIElement)RegionIdentifier.Visual, source);

            base.OnActivate(source);
        }

        /// <inheritdoc cref="InteractionRegionBase.OnFocusEnter"/>
        public override void OnFocusEnter(IFeedbackApplicable fromRegion)
        {
            WindowBoundInteraction.RaiseFocusEnter((UIElement)RegionIdentifier.Visual, fromRegion);

            base.OnFocusEnter(fromRegion);
        }

        /// <inheritdoc cref="InteractionRegionBase.OnFocusLeave"/>
        public override void OnFocusLeave(IFeedbackApplicable toRegion)
        {
            WindowBoundInteraction.RaiseFocusLeave((UIElement)RegionIdentifier.Visual, toRegion);

            base.OnFocusLeave(toRegion);
        }

        #endregion

        #region ICommandSource implementation

        public ICommand Command
        {
            get
            {
                ThrowIfWrongThread();

                // The visual's own ICommandSource.Command, such as a Button's, wins when it is
                // non-null; the WindowBoundInteraction command is the fallback.
                var commandSource = RegionIdentifier.Visual as ICommandSource;
                if (commandSource != null)
                {
                    var command = commandSource.Command;
                    if (command != null)
                    {
                        return command;
                    }
                }

                return WindowBoundInteraction.GetCommand(RegionIdentifier.Visual);
            }
            set
            {
                ThrowIfWrongThread();
                // The setter writes only the WindowBoundInteraction value, so it has no visible
                // effect while the visual's own Command is non-null.
                WindowBoundInteraction.SetCommand(RegionIdentifier.Visual, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                ThrowIfWrongThread();
                var commandSource = RegionIdentifier.Visual as ICommandSource;
                if (commandSource != null)
                {
                    // Same precedence as Command: the visual's non-null parameter wins over the
                    // WindowBoundInteraction one.
                    var commandParameter = commandSource.CommandParameter;
                    if (commandParameter != null)
                    {
                        return commandParameter;
                        
                    }
                }

                return WindowBoundInteraction.GetCommandParameter(RegionIdentifier.Visual);
            }
            set
            {
                ThrowIfWrongThread();
                WindowBoundInteraction.SetCommandParameter(RegionIdentifier.Visual, value);
            }
        }

        public IInputElement CommandTarget
        {
            get
            {
                ThrowIfWrongThread();
                var commandSource = RegionIdentifier.Visual as ICommandSource;
                if (commandSource != null)
                {
                    var commandTarget = commandSource.CommandTarget;
                    // Same precedence again; a null result here makes command routing fall back to
                    // the visual itself.
                    if (commandTarget != null)
                    {
                        return commandTarget;
                    }
                }

                return WindowBoundInteraction.GetCommandTarget(RegionIdentifier.Visual);
            }
            set
            {
                ThrowIfWrongThread();
                WindowBoundInteraction.SetCommandTarget(RegionIdentifier.Visual, value);
            }
        }

        #endregion

        void ThrowIfWrongThread()
        {
            if (InvokeRequired)
                throw new InvalidOperationException("Method must be called on the main thread.");
        }

        /// <summary>
        /// Checks the dispatcher of an element passed in, such as the argument of GetBoundingRect,
        /// rather than this region's own visual.
        /// </summary>
        static void ThrowIfWrongThread(FrameworkElement instance)
        {
            if (!instance.Dispatcher.CheckAccess())
                throw new InvalidOperationException("Method must be called on the main thread.");
        }
    }
}
