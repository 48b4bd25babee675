using System.Windows;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// Command arguments for the Activated event.
    /// </summary>
    public class ActivatedArgs : BehaviorCommandParameters
    {
        /// <summary>
        /// Carries nothing beyond the interactor; activation has no further data.
        /// </summary>
        public ActivatedArgs(WpfInteractor interactor)
            : base(interactor)
        {

        }
    }

    /// <summary>
    /// Routed event arguments for the Activated event.
    /// </summary>
    public class ActivationRoutedEventArgs : RoutedEventArgs
    {
        public ActivationRoutedEventArgs(WpfInteractor interactor)
        {
            // Ties these arguments to the Activated routed event defined on Behaviors.
            RoutedEvent = Behaviors.ActivatedEvent;
            Interactor = interactor;
        }

        public WpfInteractor Interactor { get; private set; }
    }

    /// <summary>
    /// Command arguments for the ActivationFocusChanged event.
    /// </summary>
    public class ActivationFocusChangedArgs : BehaviorCommandParameters
    {
        /// <summary>
        /// Parameter order differs from the routed counterpart, which takes the two flags before
        /// the interactor.
        /// </summary>
        public ActivationFocusChangedArgs(WpfInteractor interactor, bool hasTentativeActivationFocus, bool hasActivationFocus)
            : base(interactor)
        {
            HasTentativeActivationFocus = hasTentativeActivationFocus;
            HasActivationFocus = hasActivationFocus;
        }

        public bool HasTentativeActivationFocus { get; set; }
        public bool HasActivationFocus { get; set; }
    }

    /// <summary>
    /// Event arguments for the AttachingBehavior and DetachingBehavior events.
    /// </summary>
    public class FrameworkElementEventArgs
    {
        /// <summary>
        /// Not a RoutedEventArgs; this type is passed to plain events and only names the element
        /// involved.
        /// </summary>
        public FrameworkElementEventArgs(FrameworkElement element)
        {
            Element = element;
        }

        /// <summary>
        /// Gets the framework element.
        /// </summary>
        public FrameworkElement Element { get; private set; }
    }

    /// <summary>
    /// Routed event arguments for the HasGazeChanged event.
    /// </summary>
    public class HasGazeChangedRoutedEventArgs : RoutedEventArgs
    {
        public HasGazeChangedRoutedEventArgs(bool hasGaze, WpfInteractor interactor)
        {
            // Ties these arguments to the HasGazeChanged routed event.
            RoutedEvent = Behaviors.HasGazeChangedEvent;
            Interactor = interactor;
            HasGaze = hasGaze;
        }

        public WpfInteractor Interactor { get; private set; }
        public bool HasGaze { get; set; }
    }

    /// <summary>
    /// Command arguments for the HasGazeChanged event.
    /// </summary>
    public class HasGazeChangedArgs : BehaviorCommandParameters
    {
        /// <summary>
        /// Takes the flag first and the interactor second, matching the routed HasGazeChanged
        /// arguments.
        /// </summary>
        public HasGazeChangedArgs(bool hasGaze, WpfInteractor interactor)
            : base(interactor)
        {
            HasGaze = hasGaze;
        }

        public bool HasGaze { get; set; }
    }

    /// <summary>
    /// Routed event arguments for the Pan event.
    /// </summary>
    public class PanRoutedEventArgs : RoutedEventArgs
    {
        public PanRoutedEventArgs(double velocityX, double velocityY, WpfInteractor interactor)
        {
            // Ties these arguments to the PanningPan routed event; the velocities are stored
            // exactly as given.
            RoutedEvent = Behaviors.PanningPanEvent;
            VelocityX = velocityX;
            VelocityY = velocityY;
            Interactor = interactor;
        }

        public WpfInteractor Interactor { get; private set; }
        public double VelocityX { get; set; }
        public double VelocityY { get; set; }
    }

    /// <summary>
    /// Routed event arguments for the Step event.
    /// </summary>
    public class StepRoutedEventArgs : RoutedEventArgs
    {
        public StepRoutedEventArgs(double x, double y, double duration, WpfInteractor interactor)
        {
            // Ties these arguments to the PanningStep routed event.
            RoutedEvent = Behaviors.PanningStepEvent;
            X = x;
            Y = y;
            Duration = duration;
            Interactor = interactor;
        }

        public WpfInteractor Interactor { get; private set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Duration { get; set; }
    }

    /// <summary>
    /// Command arguments for the Pan event.
    /// </summary>
    public class PanArgs : BehaviorCommandParameters
    {
        /// <summary>
        /// Command-side copy of the pan velocities, for handlers bound to a command rather than the
        /// routed event.
        /// </summary>
        public PanArgs(double velocityX, double velocityY, WpfInteractor interactor)
            : base(interactor)
        {
            VelocityX = velocityX;
            VelocityY = velocityY;
        }

        public double VelocityX { get; set; }
        public double VelocityY { get; set; }
    }

    /// <summary>
    /// Command arguments for the Step event.
    /// </summary>
    public class StepArgs : BehaviorCommandParameters
    {
        /// <summary>
        /// Command-side copy of the step target and duration.
        /// </summary>
        public StepArgs(double x, double y, double duration, WpfInteractor interactor)
            : base(interactor)
        {
            X = x;
            Y = y;
            Duration = duration;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Duration { get; set; }
    }
}
