/*
 * Lets the user move two vertical drag lines, one at a time or together by dragging the
 * eye-tracker rectangle. Each line's X is stored as a fraction of this control's width in a
 * ScreenPlaneSetupViewModel taken from the DataContext. Preview mouse handlers decide which lines
 * a press grabs, remember the cursor-to-line offset, move the lines while the button is held, and
 * release on mouse up or leave. On load, once the tracker has a measured height, the rectangle and
 * lines are placed and storyboards fade in the content. Choosing this display first morphs the
 * flat tracker image and fades the screen before handing over to the view model; Done writes the
 * positions back and applies them.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media.Animation;
using Tobii.Configuration.Common.Extensions;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.MonitorMapping.ViewModels;
using Tobii.Tech.NETCommon.ClrExtensions;
using Size = System.Windows.Size;

#pragma warning disable 618

namespace Tobii.Configuration.MonitorMapping.Views
{
	/// <summary>
	///     Interaction logic for ScreenPlaneSetupControl.xaml
	/// </summary>
	public partial class ScreenPlaneSetupControl
	{
		/// <summary>
		/// Which drag lines a mouse press grabbed; Both means the press landed on the eye-tracker
		/// rectangle, so the two lines move together and keep their spacing.
		/// </summary>
		private enum LineSelected
		{
			None,
			Left,
			Right,
			Both,
		}
		/// <summary>
		/// Used only as an animation target: AnimateDragLineMovements animates it, and the change
		/// callback copies each value into the model's LeftLineXNormalized. The value is therefore
		/// a fraction of the width, not pixels.
		/// </summary>
		public static readonly DependencyProperty LeftLineXMarginProperty =
			DependencyProperty.Register("LeftLineXMargin", typeof(double), typeof(ScreenPlaneSetupControl), new PropertyMetadata(0d, LeftLineXMarginChanged));

		/// <summary>
		/// Same as LeftLineXMargin, but for the right line; values are copied into
		/// RightLineXNormalized.
		/// </summary>
		public static readonly DependencyProperty RightLineXMarginProperty =
			DependencyProperty.Register("RightLineXMargin", typeof(double), typeof(ScreenPlaneSetupControl), new PropertyMetadata(0d, RightLineXMarginChanged));

		/// <summary>
		/// Filled by Model on the first successful read of the DataContext; later DataContext
		/// changes are not picked up.
		/// </summary>
		private ScreenPlaneSetupViewModel _viewModel;
		private LineSelected _lineSelectedForDrag;

		public ScreenPlaneSetupControl()
		{
			InitializeComponent();
			// Goes through the setter so both lines' Movement.IsMoving flags start cleared.
			LineSelectedForDrag = LineSelected.None;
			// Positioning and animations wait for Loaded because they need the actual sizes and
			// the view model from the DataContext.
			Loaded += OnViewLoaded;
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new CalibrationViewAutomationPeer(this);
		}

		/// <summary>
		/// Pixel gap between the lines; for example, normalized 0.25 and 0.75 at a width of 800
		/// give 600.
		/// </summary>
		public double DistanceBetweenLines => RightLineX - LeftLineX;

		/// <summary>
		/// Hover flags, refreshed by SetMouseCursor only while the left button is up.
		/// </summary>
		public bool IsMouseOverTracker { get; set; }
		public bool IsMouseOverLeftLine { get; set; }
		public bool IsMouseOverRightLine { get; set; }
		private const double MarginFromEyeTrackerToBottomOfScreen = 150;

		/// <summary>
		/// Pixel view of the model's normalized X: reading multiplies by ActualWidth and writing
		/// divides by it, so a zero width gives infinite or NaN values.
		/// </summary>
		private double LeftLineX
		{
			get { return XToPixels(Model.LeftLineXNormalized); }
			set { Model.LeftLineXNormalized = XToNormalized(value); }
		}

		private double RightLineX
		{
			get { return XToPixels(Model.RightLineXNormalized); }
			set { Model.RightLineXNormalized = XToNormalized(value); }
		}

		/// <summary>
		/// Setting this also marks the single dragged line as moving through the Movement attached
		/// property; Both and None clear the flag on both lines.
		/// </summary>
		private LineSelected LineSelectedForDrag
		{
			get => _lineSelectedForDrag;
			set
			{
				_lineSelectedForDrag = value;
				Movement.SetIsMoving(LeftLine, _lineSelectedForDrag == LineSelected.Left);
				Movement.SetIsMoving(RightLine, _lineSelectedForDrag == LineSelected.Right);
			}
		}

		/// <summary>
		/// Cursor-to-line offset captured on mouse down, so a grabbed line keeps its distance from
		/// the cursor instead of jumping its centre under it.
		/// </summary>
		private double MouseToLeftLineHorizontalOffset { get; set; }
		private double MouseToRightLineHorizontalOffset { get; set; }

		/// <summary>
		/// Forwards each animated LeftLineXMargin value to the model unchanged, since both are
		/// normalized; changes on other owner types are ignored.
		/// </summary>
		private static void LeftLineXMarginChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			var monitorVisualizationPanel = dependencyObject as ScreenPlaneSetupControl;
			if (monitorVisualizationPanel != null)
			{
				monitorVisualizationPanel.Model.LeftLineXNormalized = (double)dependencyPropertyChangedEventArgs.NewValue;
			}
		}

		private static void RightLineXMarginChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			var monitorVisualizationPanel = dependencyObject as ScreenPlaneSetupControl;
			if (monitorVisualizationPanel != null)
			{
				monitorVisualizationPanel.Model.RightLineXNormalized = (double)dependencyPropertyChangedEventArgs.NewValue;
			}
		}

		/// <summary>
		/// Retries reading the DataContext as ScreenPlaneSetupViewModel until that succeeds, then
		/// keeps returning the cached instance. It is null while the DataContext is missing or of
		/// another type.
		/// </summary>
		private ScreenPlaneSetupViewModel Model
		{
			get
			{
				_viewModel = _viewModel ?? DataContext as ScreenPlaneSetupViewModel ;
				return _viewModel;
			}
		}

		/// <summary>
		/// Rebuilds the setup object with the current line positions, keeping its specifications
		/// and aspect ratio, then calls Apply. Without a setup object it only calls Apply.
		/// </summary>
		private void DoneButton_OnClick(object sender, RoutedEventArgs e)
		{
			var movingLinesScreenPlaneSetup = Model.MovingLinesScreenPlaneSetup;
			if (movingLinesScreenPlaneSetup != null)
			{
				// Converting the pixel getters back gives the model's normalized values; for
				// example, 200 px at a width of 800 is 0.25.
				var left = XToNormalized(LeftLineX);
				var right = XToNormalized(RightLineX);
				Model.MovingLinesScreenPlaneSetup = new MovingLinesScreenPlaneSetup(movingLinesScreenPlaneSetup.EyeTrackerSpecifications, movingLinesScreenPlaneSetup.MonitorAspectRatio, left, right);
			}

			Model.Apply();
		}

		private void ThisDisplayButton_OnClick(object sender, RoutedEventArgs e)
		{
			var button = sender as UIElement;
			if (button != null)
			{
				// Disable the button so that it can't be clicked multiple times when the animation is performed.
				button.IsEnabled = false;
			}

			// The view model hears of the selection only after the morph storyboard and
			// FadeInOutEyeTrackers have both finished. The page-load animations are then queued on
			// the dispatcher rather than run inside the Completed handler.
			AnimateFlatEyeTrackerAndFadeOutScreen(() =>
			{
				Model.DisplaySelected();
				Dispatcher.InvokeAsync(RunPageLoadAnimations);
			});
		}

		private void WindowPreviewMouseMove(object sender, MouseEventArgs e)
		{
			// Positions are relative to this control, the same pixel space as LeftLineX and
			// RightLineX.
			var mouseCursorPosition = e.GetPosition(this);
			SetMouseCursor(mouseCursorPosition, e.LeftButton);

			if(LineSelectedForDrag == LineSelected.None)
				return;

			// The new X is the cursor X plus the stored offset. Grabbing a line at 200 px with the
			// cursor at 205 gives an offset of -5, so moving the cursor to 305 puts the line at
			// 300, or 0.375 of an 800 px width. With Both, the two lines shift by the same amount.
			if (LineSelectedForDrag == LineSelected.Left || LineSelectedForDrag == LineSelected.Both)
				LeftLineX = mouseCursorPosition.X + MouseToLeftLineHorizontalOffset;

			if (LineSelectedForDrag == LineSelected.Right || LineSelectedForDrag == LineSelected.Both)
				RightLineX = mouseCursorPosition.X + MouseToRightLineHorizontalOffset;
		}

		private void WindowPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Ending a drag also clears the lines' moving flags through the setter.
			LineSelectedForDrag = LineSelected.None;
		}

		private void WindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The left line is tested first, so where hit areas overlap the left line wins, and
			// either line wins over the tracker. A press elsewhere leaves the selection unchanged.
			var mouseCursorPosition = e.GetPosition(this);

			if (CursorIsOnLeftLine(mouseCursorPosition))
			{
				LineSelectedForDrag = LineSelected.Left;
				MouseToLeftLineHorizontalOffset = LeftLineX - mouseCursorPosition.X;
			}
			else if (CursorIsOnRightLine(mouseCursorPosition))
			{
				LineSelectedForDrag = LineSelected.Right;
				MouseToRightLineHorizontalOffset = RightLineX - mouseCursorPosition.X;
			}
			else if (CursorIsOnEyeTracker())
			{
				LineSelectedForDrag = LineSelected.Both;
				MouseToLeftLineHorizontalOffset = LeftLineX - mouseCursorPosition.X;
				MouseToRightLineHorizontalOffset = RightLineX - mouseCursorPosition.X;
			}
		}

		private void WindowMouseLeave(object sender, MouseEventArgs e)
		{
			// Leaving cancels any drag in progress, the same as releasing the button.
			LineSelectedForDrag = LineSelected.None;
		}

		private double XToNormalized(double x)
		{
			return x / ActualWidth;
		}

		private double XToPixels(double x)
		{
			return x * ActualWidth;
		}

		/// <summary>
		/// While the button is down, the cursor only shows whether a drag is active. The hover
		/// flags refresh only when the button is up, so they keep their last values during a drag.
		/// </summary>
		private void SetMouseCursor(Point mouseCursorPosition, MouseButtonState leftButtonState)
		{
			if (leftButtonState == MouseButtonState.Pressed)
			{
				Cursor = LineSelectedForDrag == LineSelected.None ? Cursors.Arrow : Cursors.SizeWE;
			}
			else
			{
				IsMouseOverTracker = CursorIsOnEyeTracker();
				IsMouseOverLeftLine = CursorIsOnLeftLine(mouseCursorPosition);
				IsMouseOverRightLine = CursorIsOnRightLine(mouseCursorPosition);

				Cursor = IsMouseOverLeftLine || IsMouseOverRightLine || IsMouseOverTracker ? Cursors.SizeWE : Cursors.Arrow;
			}
		}

		private bool CursorIsOnLeftLine(Point mouseCursorPosition)
		{
            // The hit area extends half the line's width on each side of its X, and only below
            // ActualHeight minus the line's height, which treats the line as reaching this
            // control's bottom edge. For example, a 10 px line at 200 accepts X from 195 to 205.
            return CursorIsOnLine(mouseCursorPosition, LeftLineX, LeftLine.ActualWidth / 2, ActualHeight - LeftLine.ActualHeight);
		}

		private bool CursorIsOnRightLine(Point mouseCursorPosition)
		{
            return CursorIsOnLine(mouseCursorPosition, RightLineX, RightLine.ActualWidth / 2, ActualHeight - RightLine.ActualHeight);
		}

		private static bool CursorIsOnLine(Point mouseCursorPosition, double lineX, double width, double lineY)
		{
			// Both tests are inclusive.
			return Math.Abs(mouseCursorPosition.X - lineX) <= width && mouseCursorPosition.Y >= lineY;
		}

		private bool CursorIsOnEyeTracker()
		{
			// Relies on WPF's own hit testing of the rectangle, not on the cursor point.
			return EyeTrackerRectangle.IsMouseOver;
		}

		private void OnViewLoaded(object sender, RoutedEventArgs e)
		{
			// Nothing is positioned or animated in design mode.
			if(DesignerProperties.GetIsInDesignMode(this))
				return;

			// The intro page skips tracker positioning and only fades in its content.
			if (Model.ShowIntro)
			{
				RunPageLoadAnimations();
				return;
			}
			PositionTrackerAndRunPageLoadAnimations();
		}

		private void PositionTrackerAndRunPageLoadAnimations()
		{
			// We need to wait with this until the eye tracker actually has a height,
			// which takes two pass measures in the UI-thread. By subscribing to height changes 
			// we don't risk that we keep blocking the UI thread in this method, while not having 
			// a height.
			if (EyeTrackerRectangle.ActualHeight.IsCloseToZero())
			{
				// The handler removes itself on the first height change and calls this method
				// again.
				EyeTrackerRectangle.SizeChanged += EyeTrackerRectangleOnSizeChanged;
				return;
			}
			// Puts the tracker at its lowest allowed top.
			PositionEyeTrackerAndDragLines(MaxCanvasTopPositionOfEyeTracker);
			RunPageLoadAnimations();
		}

		private void EyeTrackerRectangleOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
		{
			// Width-only changes are ignored; if the new height is still close to zero, the retry
			// subscribes again.
			if(sizeChangedEventArgs.HeightChanged)
			{
				EyeTrackerRectangle.SizeChanged -= EyeTrackerRectangleOnSizeChanged;
				PositionTrackerAndRunPageLoadAnimations();
			}
		}

		private void RunPageLoadAnimations()
		{
			// Storyboards are shared resources looked up by key; FindResource throws if a key is
			// missing.
			var fadeInIntroOrExplainingText = Model.ShowIntro ? "FadeInIntroText" : "FadeInExplainingText";
			((Storyboard)FindResource(fadeInIntroOrExplainingText)).Begin();
			((Storyboard)FindResource("FadeInButtons")).Begin();
			if (Model.FadeInBackground)
			{
				((Storyboard)FindResource("FadeInBackground")).Begin();
				// Cleared after the first run, so later runs, such as after a display is selected,
				// do not fade the background in again.
				Model.FadeInBackground = false;
			}

			// The drag lines and the camera image belong only to the non-intro page, and the
			// camera image fades in only when ShowSetupLine is false.
			if (!Model.ShowIntro)
			{
				AnimateDragLineMovements();

				if(!Model.ShowSetupLine)
				{
					((Storyboard)FindResource("FadeInCameraImage")).Begin();
				}
			}
		}

		/// <summary>
		/// The lowest top that still leaves the fixed 150 px margin below the tracker; a 600 px
		/// container and a 40 px tracker give 410.
		/// </summary>
		private double MaxCanvasTopPositionOfEyeTracker => DragLinesContainer.ActualHeight - EyeTrackerRectangle.ActualHeight - MarginFromEyeTrackerToBottomOfScreen;
		/// <summary>
		/// Reads _viewModel directly, so Model must have been read earlier, which every caller
		/// does. With LineIsOnSide false and a 40 px tracker, this is 10.
		/// </summary>
		private double OffsetFromEyeTrackerTopToFlatPartOfEyeTracker=> _viewModel.LineIsOnSide ? 0 : EyeTrackerRectangle.ActualHeight / 4;
		/// <summary>
		/// Lines start halfway down the tracker when LineIsOnSide is true and a quarter down
		/// otherwise: 20 or 10 for a 40 px tracker.
		/// </summary>
		private double OffsetFromEyeTrackerTopToDragLineTop=> _viewModel.LineIsOnSide ? EyeTrackerRectangle.ActualHeight / 2 : EyeTrackerRectangle.ActualHeight / 4;

		/// <summary>
		/// Runs four parallel one-second animations (the flat tracker's left, width and top, plus
		/// the screen's opacity), then the FadeInOutEyeTrackers resource, then completedAction.
		/// </summary>
		private void AnimateFlatEyeTrackerAndFadeOutScreen(Action completedAction)
		{
			var animationDuration = TimeSpan.FromMilliseconds(1000);
			var duration = new Duration(animationDuration);
			var from = (double)FlatEyeTrackerOnScreen.GetValue(Canvas.LeftProperty);
			// The left and width targets are the model's tracker fractions converted to pixels.
			var to = XToPixels(Model.TrackerLeft);

			var leftAnimation = new DoubleAnimation
			{
				Duration = duration,
				From = from,
				To = to,
				EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
			};
			Storyboard.SetTarget(leftAnimation, FlatEyeTrackerOnScreen);
			Storyboard.SetTargetProperty(leftAnimation, new PropertyPath(Canvas.LeftProperty));

			// The start value is the rendered ActualWidth, while the animated property is Width.
			from = (double)FlatEyeTrackerOnScreen.GetValue(ActualWidthProperty);
			to = XToPixels(Model.TrackerWidth);
			var widthAnimation = new DoubleAnimation
			{
				Duration = duration,
				From = from,
				To = to,
				EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
			};
			Storyboard.SetTarget(widthAnimation, FlatEyeTrackerOnScreen);
			Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(WidthProperty));

			from = (double)FlatEyeTrackerOnScreen.GetValue(Canvas.TopProperty);
			// The tracker top is raised by the flat-part offset and clamped to the lowest allowed
			// top, and the flat image ends that offset below it. With offset 10 and max 410, a
			// start of 300 gives newTop 290 and an end of 300, so there is no movement. A start of
			// 450 gives newTop 410 and an end of 420.
			var newTop = Math.Min(from - OffsetFromEyeTrackerTopToFlatPartOfEyeTracker, MaxCanvasTopPositionOfEyeTracker);
			to = newTop + OffsetFromEyeTrackerTopToFlatPartOfEyeTracker;
			var topAnimation = new DoubleAnimation
			{
				Duration = duration,
				From = from,
				To = to,
				EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
			};
			Storyboard.SetTarget(topAnimation, FlatEyeTrackerOnScreen);
			Storyboard.SetTargetProperty(topAnimation, new PropertyPath(Canvas.TopProperty));

			var screenFadeAnimation = new DoubleAnimation
			{
				Duration = duration,
				From = 1,
				To = 0
			};
			Storyboard.SetTarget(screenFadeAnimation, Screen);
			Storyboard.SetTargetProperty(screenFadeAnimation, new PropertyPath(OpacityProperty));

			var sb = new Storyboard {Children = {leftAnimation, widthAnimation, topAnimation, screenFadeAnimation}};
			sb.Completed += (sender, args) =>
			{
				var fadeInOutEyeTrackersStoryboard = (Storyboard)FindResource("FadeInOutEyeTrackers");
				fadeInOutEyeTrackersStoryboard.Completed += (o, eventArgs) =>
				{
					completedAction.Invoke();
				};
				fadeInOutEyeTrackersStoryboard.Begin();
			};

			// The real tracker rectangle and lines jump to their final top at once, while the flat
			// image animates toward them.
			PositionEyeTrackerAndDragLines(newTop);
			sb.Begin();
		}

		/// <summary>
		/// Places the tracker at the given top and both lines just below it, stretched to the
		/// container bottom. For example, top 410 with offset 10 in a 600 px container gives lines
		/// at 420 that are 180 high.
		/// </summary>
		private void PositionEyeTrackerAndDragLines(double canvasTopProperty)
		{
			EyeTrackerRectangle.SetValue(Canvas.TopProperty, canvasTopProperty);

			LeftLine.SetValue(Canvas.TopProperty, canvasTopProperty + OffsetFromEyeTrackerTopToDragLineTop);
			RightLine.SetValue(Canvas.TopProperty, canvasTopProperty + OffsetFromEyeTrackerTopToDragLineTop);
			LeftLine.SetValue(HeightProperty, DragLinesContainer.ActualHeight - (canvasTopProperty + OffsetFromEyeTrackerTopToDragLineTop));
			RightLine.SetValue(HeightProperty, DragLinesContainer.ActualHeight - (canvasTopProperty + OffsetFromEyeTrackerTopToDragLineTop));
		}

		private void AnimateDragLineMovements()
		{
			var animationDuration = TimeSpan.FromMilliseconds(1500);
			var duration = new Duration(animationDuration);
			var leftLineXAnimation = CreateDragLineAnimation(Model.LeftLineXNormalized - 0.01, Model.LeftLineXNormalized, duration);
			Storyboard.SetTargetProperty(leftLineXAnimation, new PropertyPath(LeftLineXMarginProperty));

			var rightLineXAnimation = CreateDragLineAnimation(Model.RightLineXNormalized + 0.01, Model.RightLineXNormalized, duration);
			Storyboard.SetTargetProperty(rightLineXAnimation, new PropertyPath(RightLineXMarginProperty));

			var storyboard = new Storyboard {Children = {leftLineXAnimation, rightLineXAnimation}};

			storyboard.Begin();
		}

		/// <summary>
		/// Targets this control; the caller sets which dependency property to animate.
		/// </summary>
		private DoubleAnimation CreateDragLineAnimation(double startValue, double stopValue, Duration duration)
		{
			var animation = new DoubleAnimation { Duration = duration, From = startValue, To = stopValue };
			animation.EasingFunction = new BackEase { EasingMode = EasingMode.EaseInOut };
			Storyboard.SetTarget(animation, this);

			return animation;
		}
	}
}
