/*
 * Implements a horizontal slider with three handles over a track rectangle: a lower boundary, a
 * position and an upper boundary. Each value and each interaction flag is a dependency property
 * that binds two-way by default. The coerce callbacks of LowerBoundary, Position and UpperBoundary
 * clamp each value against the others and also lay the handles and trail elements out along the
 * track, so every assignment to one of them is also a layout pass. Drag, mouse-move and arrow-key
 * handlers turn pointer coordinates or tick steps into new values and assign them, which leaves
 * clamping and repositioning to coercion. Mouse and key presses are also reported to bound
 * ICommand objects, and mouse-over flags for highlighting change only while the left button is up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Tobii.GazeViewer.BlendViews.Blend
{
    public partial class RangedSliderUserControl : UserControl
    {
        /// <summary>
        /// X coordinate, relative to this control, where the left button last went down on the
        /// position selection button. The mouse-move handler drags the position handle only when
        /// this start point lay strictly between the two boundary handles.
        /// </summary>
        private double _positionSelectionDragStartPosition;
        /// <summary>
        /// X coordinate, relative to this control, where the left button last went down on the
        /// boundary selection button. Comparing it with the position handle's centre decides which
        /// boundary a later drag moves.
        /// </summary>
        private double _boundarySelectionDragStartPosition;

        public RangedSliderUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lower end of the value range. MinValueChanged keeps it at or above 0 and at or below
        /// MaxValue.
        /// </summary>
        public double MinValue
        {
            get
            {
                return (double)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        /// <summary>
        /// Upper end of the value range. MaxValueChanged keeps it at or above 0 and at or above
        /// MinValue.
        /// </summary>
        public double MaxValue
        {
            get
            {
                return (double)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// Every assignment passes through CoerceCurrentPosition, which clamps the value into
        /// [LowerBoundary, UpperBoundary] and moves the position handle and Tail to match.
        /// </summary>
        public double Position
        {
            get
            {
                return (double)GetValue(PositionProperty);
            }
            set
            {
                SetValue(PositionProperty, value);
            }
        }

        /// <summary>
        /// Start of the selected interval. Assignments pass through CoerceCurrentLowerBoundary,
        /// which may push Position up so it stays inside the interval.
        /// </summary>
        public double LowerBoundary
        {
            get
            {
                return (double)GetValue(LowerBoundaryProperty);
            }
            set
            {
                SetValue(LowerBoundaryProperty, value);
            }
        }

        /// <summary>
        /// End of the selected interval. Assignments pass through CoerceCurrentUpperBoundary, which
        /// may pull Position down so it stays inside the interval.
        /// </summary>
        public double UpperBoundary
        {
            get
            {
                return (double)GetValue(UpperBoundaryProperty);
            }
            set
            {
                SetValue(UpperBoundaryProperty, value);
            }
        }

        /// <summary>
        /// While this or PositionSliderEnabled is false, position drags, selection-button drags and
        /// arrow keys leave Position unchanged.
        /// </summary>
        public bool PositionSliderVisible
        {
            get
            {
                return (bool)GetValue(PositionSliderVisibleProperty);
            }
            set
            {
                SetValue(PositionSliderVisibleProperty, value);
            }
        }

        public bool PositionSliderEnabled
        {
            get
            {
                return (bool)GetValue(PositionSliderEnabledProperty);
            }
            set
            {
                SetValue(PositionSliderEnabledProperty, value);
            }
        }

        /// <summary>
        /// While this or RangeSlidersEnabled is false, both boundary drag handlers return without
        /// changing a value.
        /// </summary>
        public bool RangeSlidersVisible
        {
            get
            {
                return (bool)GetValue(RangeSlidersVisibleProperty);
            }
            set
            {
                SetValue(RangeSlidersVisibleProperty, value);
            }
        }

        public bool RangeSlidersEnabled
        {
            get
            {
                return (bool)GetValue(RangeSlidersEnabledProperty);
            }
            set
            {
                SetValue(RangeSlidersEnabledProperty, value);
            }
        }

        /// <summary>
        /// Required, together with the two position-slider flags, before a drag over the position
        /// selection button moves the position handle.
        /// </summary>
        public bool PositionSelectionEnabled
        {
            get
            {
                return (bool)GetValue(PositionSelectionEnabledProperty);
            }
            set
            {
                SetValue(PositionSelectionEnabledProperty, value);
            }
        }

        public double LowerBoundaryTick
        {
            get
            {
                return (double)GetValue(LowerBoundaryTickProperty);
            }
            set
            {
                SetValue(LowerBoundaryTickProperty, value);
            }
        }

        /// <summary>
        /// Amount an arrow key adds to or subtracts from Position. It defaults to 0.1, and the
        /// result is clamped when assigned.
        /// </summary>
        public double PositionTick
        {
            get
            {
                return (double)GetValue(PositionTickProperty);
            }
            set
            {
                SetValue(PositionTickProperty, value);
            }
        }

        public double UpperBoundaryTick
        {
            get
            {
                return (double)GetValue(UpperBoundaryTickProperty);
            }
            set
            {
                SetValue(UpperBoundaryTickProperty, value);
            }
        }

        /// <summary>
        /// Highlight flags set by the enter and leave handlers near the end of the class. They
        /// change only while the left mouse button is up.
        /// </summary>
        public bool IsMouseOverLowerBoundaryHandle
        {
            get
            {
                return (bool)GetValue(IsMouseOverLowerBoundaryHandleProperty);
            }
            set
            {
                SetValue(IsMouseOverLowerBoundaryHandleProperty, value);
            }
        }

        public bool IsMouseOverPositionSliderHandle
        {
            get
            {
                return (bool)GetValue(IsMouseOverPositionSliderHandleProperty);
            }
            set
            {
                SetValue(IsMouseOverPositionSliderHandleProperty, value);
            }
        }

        public bool IsMouseOverUpperBoundaryHandle
        {
            get
            {
                return (bool)GetValue(IsMouseOverUpperBoundaryHandleProperty);
            }
            set
            {
                SetValue(IsMouseOverUpperBoundaryHandleProperty, value);
            }
        }

        public bool IsMouseOverSelectedInterval
        {
            get
            {
                return (bool)GetValue(IsMouseOverSelectedIntervalProperty);
            }
            set
            {
                SetValue(IsMouseOverSelectedIntervalProperty, value);
            }
        }

        public bool IsMouseOverTrack
        {
            get
            {
                return (bool)GetValue(IsMouseOverTrackProperty);
            }
            set
            {
                SetValue(IsMouseOverTrackProperty, value);
            }
        }

        /// <summary>
        /// MousePressed and MouseReleased are executed with a null parameter on every mouse button
        /// press and release inside the control. A null command is skipped.
        /// </summary>
        public ICommand MousePressed
        {
            get
            {
                return (ICommand)GetValue(MousePressedProperty);
            }
            set
            {
                SetValue(MousePressedProperty, value);
            }
        }

        public ICommand MouseReleased
        {
            get
            {
                return (ICommand)GetValue(MouseReleasedProperty);
            }
            set
            {
                SetValue(MouseReleasedProperty, value);
            }
        }

        /// <summary>
        /// KeyPressed runs after an arrow key steps Position. KeyReleased runs when an arrow key is
        /// released on the position handle.
        /// </summary>
        public ICommand KeyPressed
        {
            get
            {
                return (ICommand)GetValue(KeyPressedProperty);
            }
            set
            {
                SetValue(KeyPressedProperty, value);
            }
        }

        public ICommand KeyReleased
        {
            get
            {
                return (ICommand)GetValue(KeyReleasedProperty);
            }
            set
            {
                SetValue(KeyReleasedProperty, value);
            }
        }

        /// <summary>
        /// The range defaults to 0..1. The changed callbacks correct an out-of-range value after it
        /// is stored, by assigning the property again.
        /// </summary>
        private static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MinValueChanged));

        private static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MaxValueChanged));

        /// <summary>
        /// The three value properties use coerce callbacks instead of changed callbacks, so the
        /// clamped number becomes the effective value and the layout code runs on each assignment.
        /// </summary>
        private static readonly DependencyProperty LowerBoundaryProperty =
            DependencyProperty.Register("LowerBoundary", typeof(double), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceCurrentLowerBoundary));

        /// <summary>
        /// Position defaults to 1.0, the same as UpperBoundary and MaxValue, so it starts at the
        /// right end of the interval.
        /// </summary>
        private static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(double), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceCurrentPosition));

        private static readonly DependencyProperty UpperBoundaryProperty =
            DependencyProperty.Register("UpperBoundary", typeof(double), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceCurrentUpperBoundary));

        private static readonly DependencyProperty PositionSliderVisibleProperty =
            DependencyProperty.Register("PositionSliderVisible", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)); 

        private static readonly DependencyProperty RangeSlidersVisibleProperty =
            DependencyProperty.Register("RangeSlidersVisible", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty PositionSliderEnabledProperty =
            DependencyProperty.Register("PositionSliderEnabled", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty RangeSlidersEnabledProperty =
            DependencyProperty.Register("RangeSlidersEnabled", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty PositionSelectionEnabledProperty =
            DependencyProperty.Register("PositionSelectionEnabled", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty LowerBoundaryTickProperty =
            DependencyProperty.Register("LowerBoundaryTick", typeof(double), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)); 

        private static readonly DependencyProperty PositionTickProperty =
            DependencyProperty.Register("PositionTick", typeof(double), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty UpperBoundaryTickProperty =
            DependencyProperty.Register("UpperBoundaryTick", typeof(double), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty IsMouseOverLowerBoundaryHandleProperty =
            DependencyProperty.Register("IsMouseOverLowerBoundaryHandle", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty IsMouseOverPositionSliderHandleProperty =
            DependencyProperty.Register("IsMouseOverPositionSliderHandle", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty IsMouseOverUpperBoundaryHandleProperty =
            DependencyProperty.Register("IsMouseOverUpperBoundaryHandle", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty IsMouseOverSelectedIntervalProperty =
            DependencyProperty.Register("IsMouseOverSelectedInterval", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty IsMouseOverTrackProperty =
            DependencyProperty.Register("IsMouseOverTrack", typeof(bool), typeof(RangedSliderUserControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly DependencyProperty MousePressedProperty =
            DependencyProperty.RegisterAttached("MousePressed", typeof(ICommand), typeof(RangedSliderUserControl));

        private static readonly DependencyProperty MouseReleasedProperty =
            DependencyProperty.RegisterAttached("MouseReleased", typeof(ICommand), typeof(RangedSliderUserControl));

        private static readonly DependencyProperty KeyPressedProperty =
            DependencyProperty.RegisterAttached("KeyPressed", typeof(ICommand), typeof(RangedSliderUserControl));

        private static readonly DependencyProperty KeyReleasedProperty =
            DependencyProperty.RegisterAttached("KeyReleased", typeof(ICommand), typeof(RangedSliderUserControl));

        /*
         * Private static properties and methods
         */

        private static void MinValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var attached = sender as RangedSliderUserControl;
            
            // Assigning MinValue inside this callback raises the callback again with the corrected
            // value, which then passes both checks. For example, -2 becomes 0, and 3 with MaxValue
            // 1 becomes 1.
            double rVal = (double)e.NewValue;
            if (rVal < 0.0)
            {
                attached.MinValue = 0.0;
            }
            // Both checks test the incoming value, so the clamp against MaxValue applies even
            // after the clamp to 0 above.
            if (rVal > attached.MaxValue)
            {
                attached.MinValue = attached.MaxValue;
            }
        }

        private static void MaxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var attached = sender as RangedSliderUserControl;

            double rVal = (double)e.NewValue;
            // Same scheme as MinValueChanged, mirrored. With MinValue 0.4, setting MaxValue to 0.2
            // re-enters the callback with 0.4, and a negative value becomes 0.
            if (rVal < 0.0)
            {
                attached.MaxValue = 0.0;
            }
            if (rVal < attached.MinValue)
            {
                attached.MaxValue = attached.MinValue;
            }
        }

        /// <summary>
        /// Clamps a proposed lower boundary, then lays out the lower handle and every trail that
        /// starts at its right edge. The result is returned as the stored value.
        /// </summary>
        private static object CoerceCurrentLowerBoundary(DependencyObject sender, object val)
        {
            var attached = sender as RangedSliderUserControl;

            double currentValue = (double)val;
            double coercedValue = currentValue;

            //check that the value is valid
            if (currentValue < attached.MinValue)
            {
                // Each check tests the original value, and later checks override earlier ones, so
                // the last limit that applies wins. With MaxValue 1 and UpperBoundary 0.8, an
                // input of 1.5 becomes 1 and then 0.8.
                coercedValue = attached.MinValue;
            }

            if (currentValue > attached.MaxValue)
            {
                coercedValue = attached.MaxValue;
            }

            if (currentValue > attached.UpperBoundary)
            {
                coercedValue = attached.UpperBoundary;
            }

            // Position is pushed up before the handle moves, so it never sits left of the new
            // boundary. Assigning it runs CoerceCurrentPosition, which also redraws Tail from the
            // lower handle's old margin.
            if (attached.Position < coercedValue)
            {
                attached.Position = coercedValue;
            }

            // The value is scaled by the track width as a fraction from 0 to 1, and the handle is
            // placed so its right edge lands on that point. With track width 200, track left
            // margin 10, value 0.25 and handle width 8, the margin is 50 + 10 - 8 = 52, putting
            // the right edge at 60.
            double MarginLeft = ((attached.Track.ActualWidth) * coercedValue) + attached.Track.Margin.Left - attached.LowerBoundaryThumb.Width;
            SetLeftMargin(attached.LowerBoundaryThumb, MarginLeft);
            // Reads back the margin just set, so the trails start exactly at the handle's new
            // right edge.
            double trailStartPosition = attached.LowerBoundaryThumb.Margin.Left + attached.LowerBoundaryThumb.Width;
            // Range and the position selection button both span from the lower handle's right edge
            // to the upper handle's left edge, which is the selected interval on screen.
            UpdateTrailOnTrack(attached.Range, trailStartPosition, attached.UpperBoundaryThumb.Margin.Left);
            UpdateTrailOnTrack(attached.PositionSelectionButton, trailStartPosition, attached.UpperBoundaryThumb.Margin.Left);
            // Tail is redrawn after the lower handle moves and ends at the position handle's
            // centre. This replaces any Tail drawn from the old margin by the Position assignment
            // above.
            UpdateTrailOnTrack(attached.Tail, trailStartPosition, attached.PositionSliderThumb.Margin.Left + (attached.PositionSliderThumb.Width / 2.0));

            return coercedValue;
        }

        /// <summary>
        /// Clamps a proposed position and centres the position handle on it. The interval checks
        /// come last, so LowerBoundary and UpperBoundary take precedence over MinValue and
        /// MaxValue.
        /// </summary>
        private static object CoerceCurrentPosition(DependencyObject sender, object val)
        {
            var attached = sender as RangedSliderUserControl;

            double currentValue = (double)val;
            double coercedValue = currentValue;

            //check that the value is valid
            if (currentValue < attached.MinValue)
            {
                coercedValue = attached.MinValue;
            }

            if (currentValue > attached.MaxValue)
            {
                coercedValue = attached.MaxValue;
            }

            if (currentValue < attached.LowerBoundary)
            {
                coercedValue = attached.LowerBoundary;
            }

            if (currentValue > attached.UpperBoundary)
            {
                coercedValue = attached.UpperBoundary;
            }

            // Centres the handle on the value's point. With track width 200, left margin 10, value
            // 0.5 and handle width 10, the margin is 100 + 10 - 5 = 105, so the centre is at 110.
            double MarginLeft = ((attached.Track.ActualWidth) * coercedValue) + attached.Track.Margin.Left - attached.PositionSliderThumb.Width / 2.0;
            SetLeftMargin(attached.PositionSliderThumb, MarginLeft);
            double trailStartPosition = attached.LowerBoundaryThumb.Margin.Left + attached.LowerBoundaryThumb.Width;
            // Only Tail depends on the position. Range and the selection button keep their current
            // spans.
            UpdateTrailOnTrack(attached.Tail, trailStartPosition, attached.PositionSliderThumb.Margin.Left + (attached.PositionSliderThumb.Width / 2.0));

            return coercedValue;
        }

        /// <summary>
        /// Clamps a proposed upper boundary, then lays out the upper handle and the Range and
        /// selection-button trails. The check against LowerBoundary comes last, so it overrides the
        /// MinValue and MaxValue limits.
        /// </summary>
        private static object CoerceCurrentUpperBoundary(DependencyObject sender, object val)
        {
            var attached = sender as RangedSliderUserControl;

            double currentValue = (double)val;
            double coercedValue = currentValue;

            //check that the value is valid
            if (currentValue < attached.MinValue)
            {
                coercedValue = attached.MinValue;
            }

            if (currentValue > attached.MaxValue)
            {
                coercedValue = attached.MaxValue;
            }

            if (currentValue < attached.LowerBoundary)
            {
                coercedValue = attached.LowerBoundary;
            }

            // Position is pulled down to the new boundary first. Its coerce callback then moves
            // the position handle and redraws Tail.
            if (attached.Position > coercedValue)
            {
                attached.Position = coercedValue;
            }

            // The handle's left edge lands on the value's point, with no width correction. With
            // track width 200, left margin 10 and value 0.75, the margin is 160.
            double MarginLeft = ((attached.Track.ActualWidth) * coercedValue) + attached.Track.Margin.Left;
            SetLeftMargin(attached.UpperBoundaryThumb, MarginLeft);
            // Re-spans Range and the selection button from the lower handle's right edge to the
            // upper handle's new left edge.
            double trailStartPosition = attached.LowerBoundaryThumb.Margin.Left + attached.LowerBoundaryThumb.Width;
            UpdateTrailOnTrack(attached.Range, trailStartPosition, attached.UpperBoundaryThumb.Margin.Left);
            UpdateTrailOnTrack(attached.PositionSelectionButton, trailStartPosition, attached.UpperBoundaryThumb.Margin.Left);

            return coercedValue;
        }

        /// <summary>
        /// Replaces only the left part of the margin and keeps top, right and bottom. A NaN result
        /// leaves the element where it is; NaN arises, for example, when a handle's Width is unset,
        /// since WPF reports an unset Width as NaN.
        /// </summary>
        private static void SetLeftMargin(FrameworkElement element, double leftMargin)
        {
            if (!double.IsNaN(leftMargin))
            {
                element.Margin = new Thickness(leftMargin, element.Margin.Top, element.Margin.Right, element.Margin.Bottom);
            }
        }

        /// <summary>
        /// Clamps an X coordinate to the track's horizontal extent. With left margin 10 and width
        /// 200, -5 becomes 10 and 250 becomes 210.
        /// </summary>
        private static double ValidateMarginIsOnTrack(double leftMargin, Rectangle track)
        {
            if (leftMargin < track.Margin.Left)
            {
                leftMargin = track.Margin.Left;
            }

            if (leftMargin > track.Margin.Left + track.ActualWidth)
            {
                leftMargin = track.Margin.Left + track.ActualWidth;
            }

            return leftMargin;
        }

        /// <summary>
        /// Stretches a trail element between two X coordinates. The width is the absolute
        /// difference, so if the end lies left of the start the trail still begins at startPosition
        /// and extends rightwards by that distance.
        /// </summary>
        private static void UpdateTrailOnTrack(FrameworkElement trail, double startPosition, double endPosition)
        {
            double trailWidth = Math.Abs(endPosition - startPosition);
            SetLeftMargin(trail, startPosition);
            trail.Width = trailWidth;
        }

        /// <summary>
        /// Reverses the layout formulas. An X of 60 on a track with left margin 10 and width 200
        /// gives 50 / 200 = 0.25, multiplied by (MaxValue - MinValue). A zero ActualWidth, as
        /// before the first layout pass, makes the division yield an infinity or NaN.
        /// </summary>
        private static double CalculateValue(double leftMargin, Rectangle track, double minValue, double maxValue)
        {
            return ((leftMargin - track.Margin.Left) / track.ActualWidth) * (maxValue - minValue);
        }

        /// <summary>
        /// Subtracts one tick for Left or Down, adds one for Right or Up, and returns the value
        /// unchanged for any other key. No clamping happens here; the caller's assignment to
        /// Position does it.
        /// </summary>
        private static double HandleKeyPressOnSlider(Key key, double currentSliderValue, double positionTick)
        {
            double newPosition = currentSliderValue;

            if (IsLeftDirectionKey(key))
            {
                return currentSliderValue - positionTick;
            }
            else if (IsRightDirectionKey(key))
            {
                return currentSliderValue + positionTick;
            }

            return newPosition;
        }

        /// <summary>
        /// Down counts as left and Up counts as right, so the vertical arrows also step the
        /// horizontal slider.
        /// </summary>
        private static bool IsLeftDirectionKey(Key key)
        {
            return (key == Key.Left || key == Key.Down);
        }

        private static bool IsRightDirectionKey(Key key)
        {
            return (key == Key.Right || key == Key.Up);
        }

        /// <summary>
        /// Moves the lower boundary so the handle's right edge follows the drag. The handler is
        /// also called from BoundarySelectionButtonPreviewMouseMove with a delta built there.
        /// </summary>
        private void LowerBoundaryThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!RangeSlidersVisible || !RangeSlidersEnabled)
            {
                return;
            }

             //Handle position validation
            double marginLeft = ValidateMarginIsOnTrack(LowerBoundaryThumb.Margin.Left + LowerBoundaryThumb.Width + e.HorizontalChange, Track);

            // The reference point is the current right edge plus the horizontal change, clamped
            // onto the track and converted back to a value. Coercion then re-lays out the handle
            // from that value.
            LowerBoundary = CalculateValue(marginLeft, Track, MinValue, MaxValue);
        }

        /// <summary>
        /// Does the same for the position handle, using its centre as the reference point. It is
        /// also called from PositionSelectionButtonPreviewMouseMove with a delta built there.
        /// </summary>
        private void SliderThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!PositionSliderVisible || !PositionSliderEnabled)
            {
                return;
            }

             //Handle position validation
            double marginLeft = ValidateMarginIsOnTrack(PositionSliderThumb.Margin.Left + PositionSliderThumb.Width / 2.0 + e.HorizontalChange, Track);

            Position = CalculateValue(marginLeft, Track, MinValue, MaxValue);
        }

        /// <summary>
        /// Does the same for the upper handle, whose reference point is its left edge, matching the
        /// layout in CoerceCurrentUpperBoundary.
        /// </summary>
        private void UpperBoundaryThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!RangeSlidersVisible || !RangeSlidersEnabled)
            {
                return;
            }

             //Handle position validation
            double marginLeft = ValidateMarginIsOnTrack(UpperBoundaryThumb.Margin.Left + e.HorizontalChange, Track);

            UpperBoundary = CalculateValue(marginLeft, Track, MinValue, MaxValue);
        }
       
        /// <summary>
        /// Arrow keys on the lower handle are forwarded to the position handle, so they step
        /// Position and not the boundary. Every key, arrow or not, is then marked handled.
        /// </summary>
        private void LowerBoundaryThumbPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ExecuteKeyPressOnPositionSliderThumb(sender, e, true);

            e.Handled = true;
        }

        private void PositionSliderThumbPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (PositionSliderEnabled && PositionSliderVisible)
            {
                // While the left button is held, any key is swallowed without moving the handle,
                // so keys pressed during a drag leave Position alone.
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    e.Handled = true;
                    return;
                }

                //Fixes horizontal arrow key event handling
                if (IsLeftDirectionKey(e.Key) || IsRightDirectionKey(e.Key))
                {
                    // The new value goes through CoerceCurrentPosition, so stepping past a
                    // boundary stops at it. With tick 0.1, Position 0.75 and UpperBoundary 0.8,
                    // Right proposes 0.85 and 0.8 is stored.
                    Position = HandleKeyPressOnSlider(e.Key, Position, PositionTick);

                    if (KeyPressed != null)
                    {
                        KeyPressed.Execute(null);
                    }
                }
            }
            // Keys this handler ignores are marked handled too, so none reach the handle's default
            // keyboard handling.
            e.Handled = true;
        }

        /// <summary>
        /// Same forwarding as for the lower handle: arrows step Position, and every key is marked
        /// handled.
        /// </summary>
        private void UpperBoundaryThumbPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ExecuteKeyPressOnPositionSliderThumb(sender, e, true);

            e.Handled = true;
        }

        /// <summary>
        /// Runs KeyReleased for an arrow key released on the position handle itself, whatever the
        /// visible and enabled flags are. Every key is marked handled.
        /// </summary>
        private void PositionSliderThumbPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (IsLeftDirectionKey(e.Key) || IsRightDirectionKey(e.Key))
            {
                if (KeyReleased != null)
                {
                    KeyReleased.Execute(null);
                }
            }

            e.Handled = true;
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            PositionSliderThumb.Focus();
            PositionSliderVisible = PositionSliderVisible;
            // Gives the selection button the track's width at load time. Later boundary coercions
            // replace this width with the span between the boundary handles.
            PositionSelectionButton.Width = Track.ActualWidth;
        }

        private void UserControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reassigning each value to itself runs its coerce callback again, which recomputes
            // the handle margins and trail widths from the new Track.ActualWidth.
            var currentVal = Position;
            var currentLower = LowerBoundary;
            var currentUpper = UpperBoundary;

            // The boundaries are laid out before Position so that the position handle and Tail are
            // computed from the boundary handles' new margins. Lower goes first because the upper
            // coercion spans Range from the lower handle's right edge.
            LowerBoundary = currentLower; 
            UpperBoundary = currentUpper;
            Position = currentVal;
        }

        /// <summary>
        /// Lets a left-button drag over the selection button move the position handle's centre to
        /// the pointer, while all three position flags are on. Every mouse move is marked handled.
        /// </summary>
        private void PositionSelectionButtonPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (PositionSliderEnabled && PositionSliderVisible && PositionSelectionEnabled)
            {
                Point location = e.GetPosition(this);
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    //Drag of selected interval is restricted to the withing the currently selected interval thus only proposed delta position is used to move thumb
                    if (_positionSelectionDragStartPosition > LowerBoundaryThumb.Margin.Left + LowerBoundaryThumb.Width && _positionSelectionDragStartPosition < UpperBoundaryThumb.Margin.Left)
                    {
                        // sign * distance equals location.X minus the handle's margin, and
                        // subtracting half the width makes SliderThumbDragDelta target location.X
                        // exactly. With margin 100, width 10 and the pointer at 130, the delta is
                        // 30 - 5 = 25, and 100 + 5 + 25 gives 130 before clamping.
                        var distance = Math.Abs((PositionSliderThumb.Margin.Left) - location.X);
                        var sign = location.X < PositionSliderThumb.Margin.Left ? - 1 : 1;  //if smaller than thumb position we get a negative delta from drag delta
                        SliderThumbDragDelta(sender, new DragDeltaEventArgs((sign * distance) - (PositionSliderThumb.Width / 2), 0));
                    }
                }
            }

            e.Handled = true;
        }
    
        /// <summary>
        /// If the press started at or left of the position handle's centre, the lower boundary
        /// follows the pointer; otherwise the upper one does. A start exactly at the centre takes
        /// the first branch, because it is tested first.
        /// </summary>
        private void BoundarySelectionButtonPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (RangeSlidersEnabled && RangeSlidersVisible && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Point location = e.GetPosition(this);
                var positionSliderMarginLeft = PositionSliderThumb.Margin.Left + (PositionSliderThumb.Width / 2);

                //Drag of boundary between selected intervals is limited to the left and right boundary sliders respectively, thus only proposed delta absolute position is used to determine if left or right boundary should be moved
                if (_boundarySelectionDragStartPosition <= positionSliderMarginLeft)
                {
                    // The delta is built so the lower handle's right-edge target equals
                    // location.X. With margin 40, width 8 and the pointer at 70, the delta is 30 -
                    // 8 = 22, and 40 + 8 + 22 gives 70.
                    var distance = Math.Abs(LowerBoundaryThumb.Margin.Left - location.X);
                    var sign = location.X < LowerBoundaryThumb.Margin.Left ? -1 : 1; 
                    LowerBoundaryThumbDragDelta(sender, new DragDeltaEventArgs((sign * distance) - LowerBoundaryThumb.Width, 0));
                }
                else if (_boundarySelectionDragStartPosition >= positionSliderMarginLeft)
                {
                    // The upper handle's reference point is its left edge, so the delta is simply
                    // location.X minus its margin.
                    var distance = Math.Abs(UpperBoundaryThumb.Margin.Left - location.X);
                    var sign = location.X < UpperBoundaryThumb.Margin.Left ? -1 : 1;  
                    UpperBoundaryThumbDragDelta(sender, new DragDeltaEventArgs(sign * distance, 0));
                }
            }

            e.Handled = true;
        }

        private void PositionSelectionButtonPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Arrow presses on the selection button act on the position handle, and releases are
            // forwarded the same way by the key-up handler below. Every key is marked handled.
            ExecuteKeyPressOnPositionSliderThumb(sender, e, true);
            e.Handled = true;
        }

        private void PositionSelectionButtonPreviewKeyUp(object sender, KeyEventArgs e)
        {
            ExecuteKeyPressOnPositionSliderThumb(sender, e, false);
            e.Handled = true;
        }

        private void PositionSelectionButtonPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Recorded on the preview event, ahead of the drag's mouse moves, so the move handler
            // can test where the drag began.
            _positionSelectionDragStartPosition = e.GetPosition(this).X;
        }

        private void BoundarySelectionButtonPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same capture for the boundary selection button. It is compared against the position
            // handle's centre on each move.
            _boundarySelectionDragStartPosition = e.GetPosition(this).X;
        }
    
        /// <summary>
        /// Moves focus to the position handle and calls its key-down or key-up handler directly
        /// with the original event. Only arrow keys are passed on, and only while the position
        /// slider is visible and enabled, so a forwarded release runs KeyReleased only under those
        /// flags.
        /// </summary>
        private void ExecuteKeyPressOnPositionSliderThumb(object sender, KeyEventArgs e, bool down)
        {
            if (PositionSliderEnabled && PositionSliderVisible)
            {
                //Fixes horizontal arrow key event handling
                if (IsLeftDirectionKey(e.Key) || IsRightDirectionKey(e.Key))
                {
                    PositionSliderThumb.Focus();
                    if (down)
                    {
                        PositionSliderThumbPreviewKeyDown(sender, e);
                    }
                    else 
                    {
                        PositionSliderThumbPreviewKeyUp(sender, e);
                    }
                }
            }
        }

        //Handling highlight interaction on boundary slider thumbs
        private void LowerBoundaryThumbMouseEnter(object sender, MouseEventArgs e)
        {
            // While the left button is held, enter and leave are ignored. A dragged handle
            // therefore stays highlighted after the pointer slips off it, and handles the pointer
            // crosses during a drag do not light up.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverLowerBoundaryHandle = true;
        }

        private void LowerBoundaryThumbMouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverLowerBoundaryHandle = false;
        }

        private void PositionSliderThumbMouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverPositionSliderHandle = true;
        }

        private void PositionSliderThumbMouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverPositionSliderHandle = false;
        }

        private void UpperBoundaryThumbMouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverUpperBoundaryHandle = true;
        }

        private void UpperBoundaryThumbMouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverUpperBoundaryHandle = false;
        }

        /// <summary>
        /// The selection button and the boundary selection button follow the same rule, reporting
        /// through IsMouseOverSelectedInterval and IsMouseOverTrack.
        /// </summary>
        private void PositionSelectionButtonMouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverSelectedInterval = true;
        }

        private void PositionSelectionButtonMouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverSelectedInterval = false;
        }

        private void BoundarySelectionButtonMouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverTrack = true;
        }

        private void BoundarySelectionButtonMouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            IsMouseOverTrack = false;
        }

        private void UserControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This is a preview handler, so it fires for any mouse button before child elements
            // handle the press. The command runs with a null parameter, and CanExecute is not
            // consulted.
            if (MousePressed != null)
            {
                MousePressed.Execute(null);
            }
        }

        private void UserControlPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Mirrors the press handler for button release, again for any button and with a null
            // parameter.
            if (MouseReleased != null)
            {
                MouseReleased.Execute(null);
            }
        }

        private void LowerBoundaryThumbGotFocus(object sender, RoutedEventArgs e)
        {
            // Focus given to either boundary handle moves straight on to the position handle, so
            // the boundary handles do not keep keyboard focus.
            PositionSliderThumb.Focus();
            e.Handled = true;
        }

        private void UpperBoundaryThumbGotFocus(object sender, RoutedEventArgs e)
        {
            // Same redirection as for the lower handle; the focus event is marked handled so it
            // stops here.
            PositionSliderThumb.Focus();
            e.Handled = true;
        }
    }
}
