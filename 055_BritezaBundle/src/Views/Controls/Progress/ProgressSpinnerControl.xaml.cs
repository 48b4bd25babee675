/*
 * Spinner control with a stroke brush (red by default), a stroke thickness (3 by default) and a
 * bubbling Shown routed event. Shown is raised each time the control becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Briteza.Bundle.Views.Controls.Progress
{
	public partial class ProgressSpinnerControl
	{
		private static readonly DependencyProperty StrokeProperty = DependencyProperty.Register
		(
			"Stroke", typeof(Brush), typeof(ProgressSpinnerControl), new FrameworkPropertyMetadata(Brushes.Red)
		);

		private static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register
		(
			"StrokeThickness", typeof(double), typeof(ProgressSpinnerControl), new FrameworkPropertyMetadata(3d)
		);

		private static readonly RoutedEvent ShownEvent = EventManager.RegisterRoutedEvent
		(
			"Shown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProgressSpinnerControl)
		);

		public ProgressSpinnerControl()
		{
			InitializeComponent();
			// IsVisibleChanged fires on both transitions, and the handler keeps only the change to
			// visible.
			IsVisibleChanged += OnIsVisibleChanged;
		}

		/// <summary>
		/// Handlers go through the routed-event system, so containers can also catch Shown as it
		/// bubbles up.
		/// </summary>
		public event RoutedEventHandler Shown
		{
			add => AddHandler(ShownEvent, value);
			remove => RemoveHandler(ShownEvent, value);
		}

		public Brush Stroke
		{
			get => (Brush) GetValue(StrokeProperty);
			set => SetValue(StrokeProperty, value);
		}

		public double StrokeThickness
		{
			get => (double) GetValue(StrokeThicknessProperty);
			set => SetValue(StrokeThicknessProperty, value);
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Hiding raises nothing, while each change from hidden to visible raises Shown once.
			if (IsVisible)
			{
				RaiseEvent(new RoutedEventArgs(ShownEvent));
			}
		}
	}
}
