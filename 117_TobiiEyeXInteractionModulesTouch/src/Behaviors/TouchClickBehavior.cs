/*
 * Turns a touch pad press-and-hold into a gaze-directed click or pointer warp. When a one-finger
 * hold begins, the fixation point is clamped to the screen and interactors around it are gathered
 * from the windows under a 50 × 40 mm box. The closest one, plus near neighbours, becomes the
 * target; if none is close enough, a zero-size dummy interactor starts analog mode, where the
 * finger steers a point shown by a corona window. While the session is Loaded, lifting the finger
 * left-clicks, a tap right-clicks, and a finger move, a shake, an exhausted gesture or gaze
 * leaving the outer region ends it. Every handler shares the session fields under one lock, and
 * EndTouchSnapping always returns the behavior to Awaiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Acceleration.Utils;
using Tobii.EyeX.Client.Foundation;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Modules.Pointers.UI;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    /// <summary>
    /// This behavior implements an EXPERIMENTAL accessibility feature using a Touch Pad on a laptop in combination with GT3X.
    /// </summary>
    public class TouchClickBehavior : RunnableBase, IAcquireTouchPad, IKnowIfRunning, IConcealMouse
    {
        /// <summary>
        /// The maximum allowed angle for the delta vector to the closest point on an interactor.
        /// Makes sure we don't "flip" between two targets too easily.
        /// </summary>
        private const short MaximumAllowedAngle = 30;

        /// <summary>
        /// Guards all session fields. Run, halt, the state-change, gaze, move and tap handlers and
        /// the delayed gaze-leave callback all take it, so they never interleave.
        /// </summary>
        private readonly object _lock = new object();

        private readonly IGlobalLocatorManager _locatorFinder;
        private readonly IMouseStateManager _mouseStateManager;
        private readonly Dispatcher _dispatcher;
        private readonly User32Facade _user32;
        /// <summary>
        /// Used by OnGaze to end the session only if gaze stays outside the outer region until this
        /// invoker fires; OnGaze resets it when gaze comes back.
        /// </summary>
        private readonly ThrottledInvoker _delayedGazeLeave =
            new ThrottledInvoker(200);

        private readonly IGazeManager _gazeManager;
        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private readonly IHighlightDisplay _highlightManager;
        private readonly ITouchpad _touchpadService;
        private readonly IEyeTrackingScreenProvider _screenProvider;
        private readonly IInputEmulationProvider _inputEmulationProvider;
        private readonly IMouseManager _mouseManager;
        /// <summary>
        /// Created in OnRun and set to null in OnHalt; it is shown only when a session falls back
        /// to analog mode.
        /// </summary>
        private PointerCoronaWindow _coronaWindow;

        /// <summary>
        /// Awaiting until a hold sets up a session, then Loaded until EndTouchSnapping resets it.
        /// Only Loaded lets a finger lift click or the delayed gaze-leave end the session.
        /// </summary>
        private InternalTouchSnappingMode _currentSnappingMode;
        /// <summary>
        /// The area of interest inflated by 60 mm; OnGaze uses this larger box so a brief glance
        /// away does not end the session.
        /// </summary>
        private Rectangle _outerMostRegion;
        /// <summary>
        /// A 50 × 40 mm box from CreateBigRectangle, centred first on the start point and then on
        /// the selected position. It is the size reference for "big" interactors and for the
        /// neighbour range.
        /// </summary>
        private Rectangle _areaOfInterest;
        /// <summary>
        /// Fixation point at the moment the hold began, clamped inside the screen.
        /// GetCurrentAnalogRadius measures the analog travel from here.
        /// </summary>
        private Vector2 _startPoint;
        /// <summary>
        /// Current target and the point on it to click or warp to; null whenever no session is
        /// live.
        /// </summary>
        private SelectedInteractor _selectedInteractor;
        /// <summary>
        /// After AwakeTouchSnapping, holds the selected interactor first, followed by its
        /// neighbours. An empty list means nothing usable was found and makes the caller switch to
        /// the dummy analog interactor.
        /// </summary>
        private List<ISimpleInteractor> _availableInteractors;
        private bool _acquireTouchPad;
        private bool _concealMouse;
        /// <summary>
        /// Steered point in analog mode. It starts at the start point and moves by a tenth of each
        /// finger delta.
        /// </summary>
        private Vector2 _analogPoint;
        /// <summary>
        /// Recent analog positions and detected turning points; StorePosition uses them to detect a
        /// shake.
        /// </summary>
        private List<ITimestampedVector2> _positionStorage;
        private List<ITimestampedVector2> _turningPoints;
        /// <summary>
        /// Held state captured when the session starts; its Tapped event is subscribed only while
        /// the session listens.
        /// </summary>
        private OneFingerHeldState _oneFingerHeldState;

        #region Events

        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check.
        /// </summary>
        public event EventHandler AcquireTouchPadChanged = delegate { };

        public event EventHandler ConcealMouseChanged = delegate { };

        #endregion Events

        #region Properties

        public bool AcquireTouchPad
        {
            get { return _acquireTouchPad; }
            // Raises AcquireTouchPadChanged only when the value actually changes.
            set
            {
                if (value == _acquireTouchPad)
                {
                    return;
                }

                _acquireTouchPad = value;
                AcquireTouchPadChanged(this, null);
            }
        }

        public bool ConcealMouse
        {
            get { return _concealMouse; }
            // Unlike AcquireTouchPad, this raises ConcealMouseChanged on every assignment, even
            // when the value is the same.
            set
            {
                _concealMouse = value;
                ConcealMouseChanged(this, null);
            }
        }

        #endregion Properties

        /// <summary>
        /// Stores the services and registers this instance once with the cursor-conceal manager and
        /// the touch pad service, which observe ConcealMouse and AcquireTouchPad through the change
        /// events.
        /// </summary>
        public TouchClickBehavior(IGazeManager gazeManager, ITouchPadStateMachine touchPadStateMachine, IHighlightDisplay highlightManager, ITouchpad touchpadService,
                                  IEyeTrackingScreenProvider screenProvider, IMouseManager mouseManager, User32Facade user32, IInputEmulationProvider inputEmulationProvider,
                                  IGlobalLocatorManager locatorFinder, ICursorConcealManager cursorConcealManager, IMouseStateManager mouseStateManager, Dispatcher dispatcher)
        {
            _gazeManager = gazeManager;
            _touchPadStateMachine = touchPadStateMachine;
            _highlightManager = highlightManager;
            _touchpadService = touchpadService;
            _screenProvider = screenProvider;
            _mouseManager = mouseManager;
            _user32 = user32;
            _inputEmulationProvider = inputEmulationProvider;
            _locatorFinder = locatorFinder;
            _mouseStateManager = mouseStateManager;
            _dispatcher = dispatcher;

            cursorConcealManager.Register(this);
            _touchpadService.RegisterAcquirer(this);
        }

        #region Overrides of RunnableBase
        /// <summary>
        /// Creates the corona window before subscribing, so any state change that reaches analog
        /// mode finds a window to show.
        /// </summary>
        protected override void OnRun()
        {
            lock (_lock)
            {
                _coronaWindow = new PointerCoronaWindow(_dispatcher, (int)MinimumRequiredDistanceToInteractor());
                _touchPadStateMachine.StateChanged += OnTouchPadStateChanged;
            }
        }

        /// <summary>
        /// Unsubscribes first so no new session can start, then ends any live session while the
        /// corona window still exists, because EndTouchSnapping hides the window through it. Only
        /// then is the window dropped.
        /// </summary>
        protected override void OnHalt()
        {
            lock (_lock)
            {
                _touchPadStateMachine.StateChanged -= OnTouchPadStateChanged;

                EndTouchSnapping();
                _coronaWindow = null;
            }
        }

        private void OnTouchPadStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            lock (_lock)
            {
                // A session starts only on a fresh hold (down to held) while no mouse button is
                // held, none is Loaded, gaze data is current, and gaze is outside the mouse
                // deadzone.
                if (!_mouseStateManager.ButtonIsHeld()
                    && e.NewState is OneFingerHeldState
                    && e.OldState is OneFingerDownState
                    && _currentSnappingMode == InternalTouchSnappingMode.Awaiting
                    && !_gazeManager.IsOld
                    && IsGazingOutsideDeadzone(_gazeManager.GetSuggestedFixationPoint()))
                {
                    _oneFingerHeldState = e.NewState as OneFingerHeldState;

                    // The 10 mm extra is split across both sides. For example, if 10 mm converts
                    // to 40 px on a 0–1920 px wide screen, x is clamped to 20–1900.
                    _startPoint = Clamp(_gazeManager.GetSuggestedFixationPoint(), _screenProvider.TrackedScreen.DeviceBounds, MinimumRequiredDistanceToInteractor());
                    AwakeTouchSnapping();

                    // AwakeTouchSnapping leaves the list empty when nothing is near the gaze. It
                    // also returns before setting up the area of interest in that case, so it is
                    // set here before the zero-size dummy becomes the selection and puts the
                    // session in analog mode.
                    if (!_availableInteractors.Any())
                    {
                        SetupAreaOfInterest(_startPoint);
                        _availableInteractors.Add(CreateDummyInteractorAtGaze(_startPoint));
                        _selectedInteractor = new SelectedInteractor(_availableInteractors[0], _startPoint);
                    }

                    // Needs _oneFingerHeldState and _selectedInteractor already set, because it
                    // subscribes to Tapped and highlights the selection.
                    StartTouchSnapping();
                    _currentSnappingMode = InternalTouchSnappingMode.Loaded;
                }
                else if (e.NewState is PristineState
                         && e.OldState is OneFingerHeldState
                         && _currentSnappingMode == InternalTouchSnappingMode.Loaded)
                {
                    // The click must run before EndTouchSnapping, which sets _selectedInteractor
                    // to null.
                    ActivateInteractor();
                    EndTouchSnapping();
                }
                // If the user attempt to scroll or zoom, we disable the snapping behavior.
                else if (e.NewState is ExhaustedState
                         && e.OldState is OneFingerHeldState)
                {
                    // Ends from any mode whenever the hold turns into a multi-finger or exhausted
                    // gesture.
                    EndTouchSnapping();
                }
            }
        }

        #endregion

        /// <summary>
        /// Searches a 50 × 40 mm box around the start point, picks the interactor whose boundary is
        /// closest, and rejects it when gaze missed it by more than 10 mm. It then selects a
        /// position on it and keeps only neighbours near both it and the gaze.
        /// </summary>
        private void AwakeTouchSnapping()
        {
            // Storage for position some ms back. Used for quick movement filtering.
            if (_positionStorage == null)
            {
                // Created lazily on the first session and then reused; EndTouchSnapping clears
                // them instead of replacing them.
                _positionStorage = new List<ITimestampedVector2>();
                _turningPoints = new List<ITimestampedVector2>();
            }

            // The same box picks which windows are sampled and bounds the interactor search inside
            // them.
            Rectangle bigRec = CreateBigRectangle(_startPoint);

            _availableInteractors = FindInteractorsFrom(GetLocators(bigRec, _screenProvider.TrackedScreen), bigRec);

            if (!_availableInteractors.Any())
            {
                return;
            }
            this.LogDebug($"Touch SIC killer. Found {_availableInteractors.Count} number of interactors.");

            // Finds interactor closest to gaze location.
            var closestInteractor = GetClosestInteractorFromPoint(_startPoint, _availableInteractors);

            // If point were gazing is located outside interactor MIDWAY.
            if (!closestInteractor.HighlightBounds.Contains(_startPoint))
            {
                // Distance from point to interactor.
                var distance = Vector2.Distance(GetClosestPointOnRectangleFromPoint(closestInteractor.HighlightBounds, _startPoint), _startPoint);

                // If the gaze miss is to high, exit.
                if (distance > MinimumRequiredDistanceToInteractor())
                {
                    // Leaving the list empty makes OnTouchPadStateChanged fall back to analog
                    // mode.
                    _availableInteractors.Clear();
                    return;
                }
            }

            // Set before selection because UpdateSelectedInteractor compares the interactor
            // against this box to decide whether it is big.
            SetupAreaOfInterest(_startPoint);

            // Selects the best interactor oressed on based on distance and size.
            _selectedInteractor = UpdateSelectedInteractor(closestInteractor, _startPoint, _areaOfInterest);

            // Re-centred on the chosen position so the outer region used by OnGaze follows the
            // target, not the raw gaze.
            SetupAreaOfInterest(_selectedInteractor.SelectedPosition);

            // Finds all the interactors some distance away to continously give feedback.
            var interactorsOfInterest = GetInteractorsOfInterest(_selectedInteractor, _startPoint, _availableInteractors, _screenProvider.TrackedScreen.XPixelsFromMillimeters(5), _areaOfInterest.Width);

            // The list is rebuilt in place with the selection first and its neighbours after it.
            _availableInteractors.Clear();
            _availableInteractors.Add(_selectedInteractor.Interactor);
            _availableInteractors.AddRange(interactorsOfInterest);

            this.LogDebug($"Filtered number interactors: {_availableInteractors.Count}");
        }

        /// <summary>
        /// Subscribes to movement, gaze and tap, which also acquires the touch pad and hides the
        /// mouse through the property events. It then marks and highlights the selected interactor.
        /// </summary>
        private void StartTouchSnapping()
        {
            ListenToOnMove(true);

            //Let the this selected interactor know that it is important that it remains hovered.
            _selectedInteractor.Interactor.FocusType = FocusType.Akira;

            _highlightManager.Highlight(new[] { _selectedInteractor.Interactor }, null, true);
        }

        // shouldUseRightClick is temporary until it makes sense to translate pressure into different clicks.
        private void ActivateInteractor(bool shouldUseRightClick = false)
        {
            // In analog mode the click goes to the steered point. Otherwise it goes to the
            // selected position: the gaze point held inside a big interactor, else its centre.
            var pt = IsInAnalogMode() ? _analogPoint : _selectedInteractor.SelectedPosition;
            // The tap handler passes true, giving a right click; a finger lift uses the default,
            // giving a left click.
            if (shouldUseRightClick)
            {
                _inputEmulationProvider.Mouse.RightClick(pt, false);
            }
            else
            {
                _inputEmulationProvider.Mouse.LeftClick(pt, false);
            }
        }

        /// <summary>
        /// Turning listening on also raises both property-change events, so the touch pad service
        /// and the conceal manager react immediately.
        /// </summary>
        private void ListenToOnMove(bool listenToMove)
        {
            if (listenToMove)
            {
                _touchpadService.Moved += OnFingerMove;
                _gazeManager.NewGazeData += OnGaze;
                _oneFingerHeldState.Tapped += OnFingerTapped;
                AcquireTouchPad = true;
                ConcealMouse = true;
            }
            else
            {
                _touchpadService.Moved -= OnFingerMove;
                _gazeManager.NewGazeData -= OnGaze;

                // Guarded because EndTouchSnapping can run from OnHalt before any hold has
                // captured a held state. The field itself is kept, not cleared.
                if (_oneFingerHeldState != null)
                {
                    _oneFingerHeldState.Tapped -= OnFingerTapped;
                }

                AcquireTouchPad = false;
                ConcealMouse = false;
            }
        }

        private void OnGaze(ITimestampedVector2 gazeData)
        {
            lock (_lock)
            {
                // Using outermost region as it is larger to account for user falsely looking away.
                if (!_outerMostRegion.Contains(gazeData.Vector2.ToNewVector2()))
                {
                    // Arms the timer only once, so a stream of outside samples does not keep
                    // pushing the end back.
                    if (!_delayedGazeLeave.IsRunning)
                    {
                        // Captures the session object so the delayed callback ends only this same
                        // session. A later session has a new SelectedInteractor instance and fails
                        // the reference check.
                        var session = _selectedInteractor;
                        _delayedGazeLeave.Trigger(() =>
                        {
                            lock (_lock)
                            {
                                if (_currentSnappingMode == InternalTouchSnappingMode.Loaded && _selectedInteractor == session)
                                {
                                    EndTouchSnapping();
                                }
                            }
                        });
                    }
                }
                else
                {
                    // If the gaze position returns inside the region, reset the interval.
                    if (_delayedGazeLeave.IsRunning)
                    {
                        _delayedGazeLeave.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Outside analog mode a single accepted move warps the mouse onto the target and ends the
        /// session. In analog mode moves accumulate until the point reaches the edge of the corona
        /// radius or a shake is detected.
        /// </summary>
        private void OnFingerMove(object sender, TouchpadMoveEventArgs e)
        {
            lock (_lock)
            {
                // The vertical delta's sign is flipped before use.
                var delta = new Vector2(e.XDelta, -e.YDelta);
                var lengthOfDelta = delta.Length();

                if (ShouldReturnEarly(lengthOfDelta))
                {
                    return;
                }

                if (IsInAnalogMode())
                {
                    // Steering is scaled down by ten; for example, a delta of (20, -10) moves the
                    // point by (2, -1).
                    _analogPoint.X += delta.X / 10;
                    _analogPoint.Y += delta.Y / 10;

                    _analogPoint.X = Clamp(_analogPoint.X, _screenProvider.TrackedScreen.DeviceBounds.Left, _screenProvider.TrackedScreen.DeviceBounds.Right);
                    _analogPoint.Y = Clamp(_analogPoint.Y, _screenProvider.TrackedScreen.DeviceBounds.Top, _screenProvider.TrackedScreen.DeviceBounds.Bottom);

                    // Passes the raw delta length, not the scaled one; StorePosition uses it to
                    // skip fast moves when looking for turning points.
                    StorePosition(_analogPoint, e.Fingers[0].TimeStamp, lengthOfDelta);

                    _coronaWindow.MoveTo(_analogPoint);

                    // The fraction is 1 − (travel / 5 mm)³. If 5 mm is 20 px and the point has
                    // moved 10 px, it is 1 − 0.125 = 0.875, so the corona stays mostly opaque.
                    double animationFraction = 1 - GetCurrentAnalogRadius();

                    _coronaWindow.SetOpactiy(animationFraction);

                    // The fraction drops to 0.05 or below only once travel reaches about 98% of
                    // the radius; the mouse is then warped to the analog point and the session
                    // ends.
                    if (animationFraction > 0.05)
                    {
                        return;
                    }

                    _mouseManager.WarpTo(_analogPoint);

                    EndTouchSnapping();
                }
                else
                {
                    // Deltas shorter than 6 or longer than 50 were already ignored above, so only
                    // a moderate move reaches this warp.
                    var goodDestinationOnInteractor = GetGoodWarpPositionFromInteractor(_selectedInteractor, delta);

                    _mouseManager.WarpTo(goodDestinationOnInteractor);
                    EndTouchSnapping();
                }
            }
        }

        /// <summary>
        /// A tap while holding right-clicks at the same point a lift would left-click, then ends
        /// the session.
        /// </summary>
        private void OnFingerTapped(object sender, EventArgs e)
        {
            lock (_lock)
            {
                ActivateInteractor(true);
                EndTouchSnapping();
            }
        }

        /// <summary>
        /// Detects a shake. After trimming history (positions within 800, turning points within 400
        /// of the new timestamp), it walks back over consecutive position pairs. It considers a
        /// pair only when that step is under 5 and the incoming finger delta under 7. For such a
        /// pair it takes earlier samples within 100 of the later sample, and the first one at least
        /// 10 away becomes a turning point. A second turning point inside the 400 window counts as
        /// a shake.
        /// </summary>
        private void StorePosition(Vector2 newPosition, double timeStamp, double lengthOfDelta)
        {
            // Filter for remove data older than 800 ms. Used for cursor shake gesture
            _positionStorage = _positionStorage.Where(i => timeStamp - i.Timestamp < 800).ToList();
            _turningPoints = _turningPoints.Where(i => timeStamp - i.Timestamp < 400).ToList();

            // Add the newest position.
            _positionStorage.Add(new TimestampedVector2(newPosition.ToOldVector2(), timeStamp));

            var isTurningPoint = false;

            // Iterate backwards through the storage list.
            for (var i = _positionStorage.Count - 1; i >= 1; i--)
            {
                var cTimeStamp = _positionStorage[i].Timestamp;
                var c = _positionStorage[i].Vector2;
                var p = _positionStorage[i - 1].Vector2;

                var lengthOfDeltaInLoop = (c - p).Length();

                // Avoid unnecessary for-loop iterations. Avoid Data with to large time in between. All candidates must be close to current position.
                if (!(lengthOfDeltaInLoop < 5) || !(lengthOfDelta < 7)) continue;

                var lstCandidates = _positionStorage.Where(candidate => candidate.Timestamp < cTimeStamp)
                                                    .Where(candidate => cTimeStamp - candidate.Timestamp <= 100).ToList();

                foreach (var candidate in lstCandidates)
                {
                    var delta1 = c - candidate.Vector2;
                    var distance = delta1.Length();

                    // Exclude candidates too close to the current position.
                    if (distance < 10)
                    {
                        continue;
                    }

                    // Avoid many Turning Points stored close together.
                    if (_turningPoints.Any(x => Math.Abs(x.Timestamp - candidate.Timestamp) <= 100))
                    {
                        // A candidate within 100 of an existing turning point stops the search
                        // entirely, so no new turning point is added for this sample.
                        return;
                    }

                    _turningPoints.Add(candidate);
                    isTurningPoint = true;
                    break;
                }

                if (isTurningPoint)
                {
                    break;
                }
            }

            if (!isTurningPoint)
            {
                return;
            }

            // We want at least two turning points for it to be counted as a shake.
            if (_turningPoints.Count < 2)
            {
                return;
            }

            CursorShaken();
        }

        /// <summary>
        /// Finishes analog mode early at the current steered point instead of waiting for the full
        /// radius.
        /// </summary>
        private void CursorShaken()
        {
            this.LogDebug("Cursor shaken!");
            _mouseManager.WarpTo(_analogPoint);
            EndTouchSnapping();
        }

        /// <summary>
        /// Called from every exit path: lift, tap, move, shake, gaze leave, exhausted gesture and
        /// halt. It stops listening, which releases the touch pad and shows the mouse, clears the
        /// selection, highlights and corona, returns to Awaiting and empties the shake history.
        /// </summary>
        private void EndTouchSnapping()
        {
            ListenToOnMove(false);
            ClearSelectedInteractor();
            _currentSnappingMode = InternalTouchSnappingMode.Awaiting;

            // Clear stuff.
            if (_positionStorage != null)
            {
                _positionStorage.Clear();
            }

            if (_turningPoints != null)
            {
                _turningPoints.Clear();
            }
        }

        private void ClearSelectedInteractor()
        {
            if (_availableInteractors != null)
            {
                _availableInteractors.Clear(); // Clear the old one as we use the FilteredInteractor
            }

            // Set to null rather than only cleared; AwakeTouchSnapping always assigns a fresh list
            // at the next hold.
            _availableInteractors = null;
            _selectedInteractor = null;

            _highlightManager.ClearAllHighlights();
            HideAnalogFeedbackWindow();
        }

        /// <summary>
        /// Scores every interactor except the selected one. The angle, in degrees, is taken at the
        /// selected position between the way to p and the way to the candidate's nearest boundary
        /// point; candidates over 30 are dropped. Distance weight uses half the area-of-interest
        /// width. With a zero direction the angle stays 0, worth a full 1. For example, angle 15
        /// gives 1 − 0.5³ = 0.875, and a distance of half the width adds 0. Returns null if nothing
        /// qualifies.
        /// </summary>
        private SelectedInteractor GetBestCandidate(IEnumerable<ISimpleInteractor> interactors, Vector2 p, Vector2 direction)
        {
            var interactorst = new List<InteractorScore>();

            foreach (var otherInter in interactors)
            {
                if (otherInter == _selectedInteractor.Interactor)
                {
                    continue;
                }

                var angle = 0.0;
                if (direction != Vector2.Zero)
                {
                    var closestPoint = GetClosestPointOnRectangleFromPoint(otherInter.HighlightBounds, p);
                    var first = p - _selectedInteractor.SelectedPosition;
                    var second = closestPoint - _selectedInteractor.SelectedPosition;

                    angle = GetAngleBetween(first, second);

                    // Exclusion.
                    if (angle > MaximumAllowedAngle)
                    {
                        continue;
                    }
                }

                var distance = MinDistanceFromPoint(otherInter.HighlightBounds, p);

                var distanceWeight = GetDistanceWeight(distance, _areaOfInterest.Width / 2);
                var angleWeight = GetAngleWeight(angle, MaximumAllowedAngle);

                interactorst.Add(new InteractorScore(otherInter, distance, angle, angleWeight + distanceWeight));
                this.LogDebug($"Angle: {angle} Distance: {distance} Weight: {angleWeight + distanceWeight}");
            }

            if (!interactorst.Any())
            {
                return null;
            }

            // Find score with highest weight.
            var s = interactorst.OrderBy(i => i.Weight).Reverse().First();

            this.LogDebug($"WINNER Angle: {s.Angle} Distance: {s.Distance} Weight:{s.Weight}");

            var constrainedPoint = ConstrainedPositionWithinRectangle(p, s.Interactor.HighlightBounds);

            return new SelectedInteractor(s.Interactor, constrainedPoint);
        }

        private bool ShouldReturnEarly(double lengthOfDelta)
        {
            // Analog mode accepts every move. Otherwise moves shorter than 6 or longer than 50 are
            // ignored.
            return IsInAnalogMode() ? false : lengthOfDelta < 6 || lengthOfDelta > 50;
        }

        // The purpose of this whole thing is to make sure the user doesn't have to look at a certain spot that is to small.
        private Vector2 GetGoodWarpPositionOnInteractor(Rectangle interactor, Vector2 targetPoint)
        {
            // Targets no larger than the area of interest use their centre. Larger ones use the
            // boundary point nearest the target, pulled inward by
            // ConstrainedPositionWithinRectangle.
            if (interactor.Area <= _areaOfInterest.Area)
            {
                return interactor.Center;
            }

            return ConstrainedPositionWithinRectangle(GetClosestPointOnRectangleFromPoint(interactor, targetPoint), interactor);
        }

        /// <summary>
        /// For a target that is not big, starts from its centre, steps half its size along the
        /// normalised direction, snaps to the boundary and adds the finger delta. For example, a
        /// delta pointing straight right on a 100 × 40 box reaches the right edge midpoint before
        /// the delta is added. A big target just offsets its selected position by the delta.
        /// </summary>
        private Vector2 GetGoodWarpPositionFromInteractor(SelectedInteractor interactor, Vector2 direction)
        {
            if (!IsRectangleBig(interactor.Interactor.HighlightBounds, _areaOfInterest))
            {
                return GetPointOnEdgeOfRectangle(interactor.Interactor.HighlightBounds, direction, interactor.Interactor.HighlightBounds.Center) + direction;
            }

            return interactor.SelectedPosition + direction;
        }

        /// <summary>
        /// Serves as the gaze-miss limit, the start-point screen margin and the corona window
        /// argument.
        /// </summary>
        private double MinimumRequiredDistanceToInteractor()
        {
            return _screenProvider.TrackedScreen.XPixelsFromMillimeters(10);
        }

        /// <summary>
        /// The outer region starts as a copy of the area of interest and is then inflated by 60 mm
        /// on each axis.
        /// </summary>
        private void SetupAreaOfInterest(Vector2 centerPoint)
        {
            _areaOfInterest = CreateBigRectangle(centerPoint);
            _outerMostRegion = _areaOfInterest;
            _outerMostRegion.Inflate(_screenProvider.TrackedScreen.XPixelsFromMillimeters(60), _screenProvider.TrackedScreen.XPixelsFromMillimeters(60));
        }

        /// <summary>
        /// The zero-size rectangle has area 0, which IsInAnalogMode treats as analog. The analog
        /// point starts at the start point, so travel and radius begin at 0 and the corona starts
        /// fully opaque.
        /// </summary>
        private ISimpleInteractor CreateDummyInteractorAtGaze(Vector2 c)
        {
            var rect = new Rectangle(c.X, c.Y, 0, 0);

            _analogPoint = c;

            ShowAnalogFeedbackWindow(c);

            var analogModeInteractor = new SimpleInteractor(rect, new Thickness(0), FocusType.Akira);

            return analogModeInteractor;
        }

        private void ShowAnalogFeedbackWindow(Vector2 p)
        {
            _coronaWindow.ShowCornaAt(p, 50, PointerCoronaWindow.AnimationDirection.OutsideIn);
        }

        private void HideAnalogFeedbackWindow()
        {
            _coronaWindow.HideCorona();
        }

        /// <summary>
        /// Width is converted with the X scale and height with the Y scale.
        /// </summary>
        private Rectangle CreateBigRectangle(Vector2 center)
        {
            return CreateRectangleAround(center, 50, 40);
        }

        private double GetCurrentAnalogRadius()
        {
            var line = _startPoint - _analogPoint;
            // Cubing keeps the value small for most of the travel and makes it rise sharply near
            // the edge. Beyond the radius it exceeds 1, which makes the opacity fraction negative.
            var inOutFraction = Math.Pow(line.Length() / AnalogModeMaxRadius(), 3);

            return inOutFraction;
        }

        private double AnalogModeMaxRadius()
        {
            return _screenProvider.TrackedScreen.XPixelsFromMillimeters(5);
        }

        /// <summary>
        /// Requires a live _selectedInteractor. Any highlight area under 2 square pixels counts,
        /// including the dummy's zero area.
        /// </summary>
        private bool IsInAnalogMode()
        {
            // If the interactor is of a given size, use the dummy mode of snapping, i.e. move rest of the way by yourself.
            return _selectedInteractor.Interactor.HighlightBounds.Area < 2;
        }

        /// <summary>
        /// Distance is measured to the boundary, so a point inside a rectangle gets the distance to
        /// its nearest edge, not 0. Ties go to the later interactor, and an empty input returns
        /// null.
        /// </summary>
        private static ISimpleInteractor GetClosestInteractorFromPoint(Vector2 point, IEnumerable<ISimpleInteractor> availableInteractors)
        {
            double closestDis = double.MaxValue;
            ISimpleInteractor closestInteractor = null;

            foreach (var interactor in availableInteractors)
            {
                var closestPoint = GetClosestPointOnRectangleFromPoint(interactor.HighlightBounds, point);

                var dist = Vector2.Distance(closestPoint, point);

                if (dist > closestDis)
                {
                    continue;
                }

                closestDis = dist;
                closestInteractor = interactor;
            }

            return closestInteractor;
        }

        /// <summary>
        /// Keeps another interactor only when its boundary comes within maxDistanceFromInteractor
        /// of the selected one's boundary, measured from the point on it nearest the selected
        /// centre, and that point lies within maxDistanceFromGaze of the gaze.
        /// </summary>
        private static IEnumerable<ISimpleInteractor> GetInteractorsOfInterest(SelectedInteractor centerInteractor, Vector2 gazePoint, IEnumerable<ISimpleInteractor> avaiableInteractors,
                                                                               double maxDistanceFromInteractor, double maxDistanceFromGaze)
        {
            var lst = new List<ISimpleInteractor>();

            foreach (var avaiableInteractor in avaiableInteractors)
            {
                if (avaiableInteractor == centerInteractor.Interactor)
                {
                    continue;
                }

                var avInter = GetClosestPointOnRectangleFromPoint(avaiableInteractor.HighlightBounds, centerInteractor.Interactor.HighlightBounds.Center);
                var centerInter = GetClosestPointOnRectangleFromPoint(centerInteractor.Interactor.HighlightBounds, avInter);

                var dis = Vector2.Distance(avInter, centerInter);

                if (dis > maxDistanceFromInteractor)
                {
                    continue;
                }

                var highlightDis = Vector2.Distance(avInter, gazePoint);

                if (highlightDis > maxDistanceFromGaze)
                {
                    continue;
                }

                lst.Add(avaiableInteractor);
            }

            return lst;
        }

        /// <summary>
        /// A big target keeps the gaze point pulled slightly inside it; any other target is clicked
        /// at its centre.
        /// </summary>
        private static SelectedInteractor UpdateSelectedInteractor(ISimpleInteractor closestInteractor, Vector2 gazePoint, Rectangle areaOfReference)
        {
            if (IsRectangleBig(closestInteractor.HighlightBounds, areaOfReference))
            {
                var constrainedPoint = ConstrainedPositionWithinRectangle(gazePoint, closestInteractor.HighlightBounds);
                return new SelectedInteractor(closestInteractor, constrainedPoint);
            }

            return new SelectedInteractor(closestInteractor);
        }

        /// <summary>
        /// Any one test suffices. With a 200 × 160 reference, a 500 × 50 rectangle has only 25000
        /// of the 32000 area but counts as big because its width exceeds 400.
        /// </summary>
        private static bool IsRectangleBig(Rectangle rect, Rectangle reference)
        {
            if (rect.Area > reference.Area * 1.5)
            {
                return true;
            }
            if (rect.Width > reference.Width * 2)
            {
                return true;
            }
            if (rect.Height > reference.Height * 2)
            {
                return true;
            }

            return false;
        }

        private static Vector2 GetPointOnEdgeOfRectangle(Rectangle rectangle, Vector2 direction, Vector2 startPoint)
        {
            // Scaling by half the width and height maps the unit direction onto the rectangle's
            // half-extents before snapping to the boundary.
            direction.Normalize();

            direction.X = direction.X * (rectangle.Width / 2);
            direction.Y = direction.Y * (rectangle.Height / 2);

            var p = startPoint + direction;

            return GetClosestPointOnRectangleFromPoint(rectangle, p);
        }

        /// <summary>
        /// Checks the four edges in turn; on equal distances the later edge wins. A point inside
        /// the rectangle snaps to its nearest edge rather than staying put.
        /// </summary>
        private static Vector2 GetClosestPointOnRectangleFromPoint(Rectangle rect, Vector2 point)
        {
            var closestPointArray = new Vector2[4];
            closestPointArray[0] = ClosestPointOnLineSegment(rect.TopLeft, rect.TopRight, point);
            closestPointArray[1] = ClosestPointOnLineSegment(rect.TopRight, rect.BottomRight, point);
            closestPointArray[2] = ClosestPointOnLineSegment(rect.BottomLeft, rect.BottomRight, point);
            closestPointArray[3] = ClosestPointOnLineSegment(rect.TopLeft, rect.BottomLeft, point);

            var distance = double.MaxValue;
            var closestArrayIndex = 0;

            for (var i = 0; i < 4; i++)
            {
                var d = Vector2.Distance(closestPointArray[i], point);

                if (d > distance)
                {
                    continue;
                }

                distance = d;
                closestArrayIndex = i;
            }

            return closestPointArray[closestArrayIndex];
        }

        /// <summary>
        /// The rectangle is centred by moving its top-left corner back by half its pixel size.
        /// </summary>
        private Rectangle CreateRectangleAround(Vector2 centerPoint, int widthInMillimeter, int heightInMillimeter)
        {
            var trackedScreen = _screenProvider.TrackedScreen;
            var pixelWidth = trackedScreen.XPixelsFromMillimeters(widthInMillimeter);
            var pixelHeight = trackedScreen.YPixelsFromMillimeters(heightInMillimeter);

            var rect = Rectangle.Empty;
            rect.Width = pixelWidth;
            rect.Height = pixelHeight;
            rect.X = centerPoint.X - pixelWidth / 2;
            rect.Y = centerPoint.Y - pixelHeight / 2;

            return rect;
        }

        /// <summary>
        /// Projects p onto the line as a fraction t of the segment and clamps t to 0–1. For
        /// example, a=(0,0), b=(10,0), p=(4,3) gives t=0.4 and returns (4,0). A degenerate segment
        /// returns a.
        /// </summary>
        private static Vector2 ClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            var lengthOfLine = Vector2.DistanceSquared(a, b);

            //Get rid of infinity numbers by checking for points.
            if (Math.Abs(lengthOfLine) < 0.00001)
            {
                //The segment is a single point, so point A is the closest point.
                return a;
            }

            var dotProduct = Vector2.Dot(p - a, b - a) / lengthOfLine;

            if (dotProduct < 0)
            {
                return a;
            }
            if (dotProduct > 1)
            {
                return b;
            }

            return a + dotProduct * (b - a);
        }

        /// <summary>
        /// Returns 0–180 degrees. If either vector has zero length the division is 0/0 and the
        /// result is NaN.
        /// </summary>
        private static double GetAngleBetween(Vector2 red, Vector2 blue)
        {
            var upper = Vector2.Dot(red, blue);
            var acos = Math.Acos(upper / (red.Length() * blue.Length()));

            var degrees = acos * 180 / Math.PI;
            return degrees; // I think degrees are best for angle, as they offer a composite between blue and red.
        }

        /// <summary>
        /// Gives the same value as the distance to GetClosestPointOnRectangleFromPoint, computed
        /// per edge.
        /// </summary>
        private static double MinDistanceFromPoint(Rectangle rect, Vector2 point)
        {
            var minDistance = new double[4];
            minDistance[0] = MinDistanceToLineSegment(rect.TopLeft, rect.TopRight, point);
            minDistance[1] = MinDistanceToLineSegment(rect.TopRight, rect.BottomRight, point);
            minDistance[2] = MinDistanceToLineSegment(rect.BottomLeft, rect.BottomRight, point);
            minDistance[3] = MinDistanceToLineSegment(rect.TopLeft, rect.BottomLeft, point);

            var minDistanceToPoint = double.MaxValue;

            for (var i = 0; i < 4; i++)
            {
                if (minDistance[i] < minDistanceToPoint)
                {
                    minDistanceToPoint = minDistance[i];
                }
            }

            return minDistanceToPoint;
        }

        private static double MinDistanceToLineSegment(Vector2 red, Vector2 blue, Vector2 green)
        {
            return Vector2.Distance(green, ClosestPointOnLineSegment(red, blue, green));
        }

        private static Vector2 ConstrainedPositionWithinRectangle(Vector2 p, Rectangle rect)
        {
            var constrainedRec = rect;
            // Insets each side by 12.5% of the size, capped at 20. For example, a 100-wide box
            // insets 12.5, while a 400-wide box would inset 50 but is capped to 20.
            var widthConstraint = Clamp(rect.Width * 0.125, 0, 20);
            var heightConstraint = Clamp(rect.Height * 0.125, 0, 20);

            // Negative inflation pulls the edges inward, then each axis of p is clamped to the
            // smaller box.
            constrainedRec.Inflate(-1 * widthConstraint, -1 * heightConstraint);

            var constrainedP = p;

            if (constrainedP.X < constrainedRec.Left)
            {
                constrainedP.X = constrainedRec.Left;
            }
            else if (constrainedP.X > constrainedRec.Right)
            {
                constrainedP.X = constrainedRec.Right;
            }

            if (constrainedP.Y < constrainedRec.Top)
            {
                constrainedP.Y = constrainedRec.Top;
            }
            else if (constrainedP.Y > constrainedRec.Bottom)
            {
                constrainedP.Y = constrainedRec.Bottom;
            }

            return constrainedP;
        }

        private static double Clamp(double value, double min, double max)
        {
            // The lower bound is checked first, so if min exceeds max the result is min.
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Half of extra is removed from each side, keeping the point extra/2 away from every edge.
        /// </summary>
        private static Vector2 Clamp(Vector2 point, Common.Mathematics.Rectangle bounds, double extra = 0)
        {
            var newPoint = point;
            newPoint.X = Clamp(point.X, bounds.Left + extra * .5, bounds.Right - extra * .5);
            newPoint.Y = Clamp(point.Y, bounds.Top + extra * .5, bounds.Bottom - extra * .5);
            return newPoint;
        }

        /// <summary>
        /// This method tests if the gaze data is outside a deadzone from the current mouse position.
        /// Used when a user wishes to resume snapping after a dynamic mouse move event.
        /// </summary>
        public bool IsGazingOutsideDeadzone(Vector2 gaze)
        {
            // A hidden mouse has no deadzone, so any gaze counts as outside it.
            if (_mouseManager.IsHidden)
            {
                return true;
            }

            var distance = Vector2.Distance(_mouseManager.MouseState.CurrentMousePosition, gaze);

            return distance > _screenProvider.TrackedScreen.XPixelsFromMillimeters(15);
        }

        /// <summary>
        /// Both weights are 1 − (value/max)³ clamped to 0–1, giving 1 at zero and 0 at or beyond
        /// the max.
        /// </summary>
        private static double GetAngleWeight(double angle, double maxValue)
        {
            var normalized = angle / maxValue;
            return Clamp(1 - normalized * normalized * normalized, 0, 1);
        }

        private static double GetDistanceWeight(double distance, double maxDistance)
        {
            var normalized = distance / maxDistance;
            return Clamp(1 - normalized * normalized * normalized, 0, 1);
        }

        private IEnumerable<IRectBasedInteractorLocator> GetLocators(Rect rect, ScreenInformation trackedScreen)
        {
            // Samples nine points: the four corners, the centre and the four edge midpoints.
            var points = new System.Collections.Generic.List<System.Windows.Point>
            {
                rect.BottomLeft,
                rect.BottomRight,
                rect.Center(),
                rect.TopLeft,
                rect.TopRight,
                rect.Center().NewWithOffset(0, -rect.Height / 2),
                rect.Center().NewWithOffset(0, rect.Height / 2),
                rect.Center().NewWithOffset(-rect.Width / 2, 0),
                rect.Center().NewWithOffset(rect.Width / 2, 0)
            };

            var screenBounds = trackedScreen.DeviceBounds;

            for (var i = 0; i < points.Count; i++)
            {
                var point = points[i];
                // Points off the screen are clamped onto its bounds so each sample still resolves
                // to a window.
                if (trackedScreen.DeviceBounds.Contains(point))
                {
                    continue;
                }

                var x = Clamp(point.X, screenBounds.X, screenBounds.Right);
                var y = Clamp(point.Y, screenBounds.Y, screenBounds.Bottom);
                points[i] = new System.Windows.Point(x, y);
            }

            // Null window handles are dropped and the foreground window is always added, so its
            // locators are searched even if no sample point hit it.
            var nativeHwnds = points
                .Select(NativeWindowUtils.AncestorWindowFromPoint)
                .Distinct()
                .Where(hwnd => hwnd != IntPtr.Zero)
                .Concat(new[] { _user32.GetForegroundWindow() })
                .ToSet();

            return _locatorFinder.GetRectBasedInteractorLocators(nativeHwnds).ToSet();
        }

        private List<ISimpleInteractor> FindInteractorsFrom(IEnumerable<IRectBasedInteractorLocator> locators, Rectangle bounds)
        {
            var newInteractors = new List<ISimpleInteractor>();

            foreach (var locator in locators)
            {
                IEnumerable<IInteractor> interactors = locator.FindInteractorsInRect(bounds);

                foreach (var interactor in interactors)
                {
                    // Keeps only highlightable interactors that also have a HighlightInteractor
                    // behavior.
                    if (!(interactor is IHighlightableInteractor))
                    {
                        // No point in accepting interactors we can't highlight.
                        continue;
                    }

                    // Skip interactors without valid HighlightBounds
                    if (!interactor.Behaviors.Any(i => i.BehaviorType == BehaviorType.HighlightInteractor))
                    {
                        continue;
                    }

                    var newInteractor = new SimpleInteractor(interactor as IHighlightableInteractor);

                    // Interactors with identical highlight bounds are merged; the first one found
                    // is kept.
                    if (newInteractors.Any(i => i.HighlightBounds == newInteractor.HighlightBounds))
                    {
                        continue;
                    }

                    newInteractors.Add(newInteractor);
                }
            }

            return newInteractors;
        }

        // Structures
        #region Classes
        public class InteractorScore
        {
            public InteractorScore(ISimpleInteractor interactor, double distance, double angle, double weight)
            {
                Weight = weight;
                Interactor = interactor;
                Angle = angle;
                Distance = distance;
            }

            public ISimpleInteractor Interactor { get; private set; }

            public double Distance { get; private set; }

            public double Angle { get; private set; }

            public double Weight { get; private set; }
        }

        /// <summary>
        /// Pairs a target with the point to click or warp to. OnGaze compares instances by
        /// reference to recognise a session.
        /// </summary>
        public class SelectedInteractor
        {
            /// <summary>
            /// Without an explicit position, the highlight centre is used.
            /// </summary>
            public SelectedInteractor(ISimpleInteractor interactor)
            {
                Interactor = interactor;
                SelectedPosition = Interactor.HighlightBounds.Center;
            }

            public SelectedInteractor(ISimpleInteractor interactor, Vector2 selectedPosition)
            {
                SelectedPosition = selectedPosition;
                Interactor = interactor;
            }

            public ISimpleInteractor Interactor { get; private set; }

            public Vector2 SelectedPosition { get; private set; }
        }

        #endregion

        #region Enums
        /// <summary>
        /// Awaiting means no session is live; Loaded means a target is set and input is being
        /// listened to.
        /// </summary>
        private enum InternalTouchSnappingMode
        {
            Awaiting,
            Loaded
        }
        #endregion
    }
}
