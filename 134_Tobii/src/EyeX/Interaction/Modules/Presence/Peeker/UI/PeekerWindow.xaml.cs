/*
 * Draws a click-through WPF overlay, sized by SetBounds, that turns each frame's face positions
 * into animated head bubbles and can blur what lies behind it. The public methods run their Do*
 * counterparts on the UI thread. SetFaceData drives DoTick, which spawns one image per face with a
 * grow-and-fade storyboard that starts once the image loads. In side mode the bubbles are squeezed
 * into the outer fifths of the screen and lit with left and right shadows. In presence-map mode
 * blue bubbles sit over a dot brush until a fade-out storyboard runs. _pause gates every frame:
 * detection must be switched on first, and a mode change pauses for a five-second transition while
 * _images and the two storyboard lists are kept index-aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Rectangle = System.Drawing.Rectangle;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    /// <summary>
    /// Interaction logic for PeekerWindow.xaml
    /// </summary>
    public partial class PeekerWindow : IPeekerScreen, IBlurScreen
    {
        /// <summary>
        /// Pack URIs into this assembly's resources; the dot-fade and side-mode bubble bitmaps are
        /// cached by the lazy properties below, while BigDots and the blue bubble are loaded afresh
        /// at each use.
        /// </summary>
        private static readonly string DotFadeBitmapUri = "pack://application:,,,/Tobii.EyeX.Interaction.Modules.Presence;component/Assets/Peeker/DotFade5120x19.png";
        private static readonly string MyHeadBubbleBUri = "pack://application:,,,/Tobii.EyeX.Interaction.Modules.Presence;component/Assets/Peeker/MyHeadBubbleB.png";
        private static readonly string BigDotsUri = "pack://application:,,,/Tobii.EyeX.Interaction.Modules.Presence;component/Assets/Peeker/BigDots.png";
        private static readonly string HeadBubbleBlueUri = "pack://application:,,,/Tobii.EyeX.Interaction.Modules.Presence;component/Assets/Peeker/MyHeadBubbleBlue.png";
        /// <summary>
        /// Applies the blur and returns whether it took effect; DoBlur stores that result in
        /// _isBlurred, so a false return lets the next Blur call try again.
        /// </summary>
        private readonly Func<Window, bool> _onBlur;
        private readonly Func<Window, bool> _onUnblur;
        /// <summary>
        /// Fade time for the dot brush when detection switches or faces appear, much shorter than
        /// the three-second fades used elsewhere.
        /// </summary>
        private readonly TimeSpan _turnOnOffFadeoutTime = TimeSpan.FromSeconds(0.1);
        /// <summary>
        /// Parallel to _images: entry i animates image i and is named PeekerStoryboard plus the id
        /// that image got at spawn.
        /// </summary>
        private readonly List<Storyboard> _fadeInStoryboards = new List<Storyboard>();
        /// <summary>
        /// Filled only in presence-map mode, one per spawned peeker; OpenChangedState clears all
        /// peekers when its count differs from _fadeInStoryboards so the indexes stay aligned.
        /// </summary>
        private readonly List<Storyboard> _fadeOutStoryboards = new List<Storyboard>();
        private readonly List<Image> _images = new List<Image>();
        /// <summary>
        /// Starts true, so frames are ignored and the window may hide until
        /// EnablePeekerDetection(true) clears it; it is also set during a mode transition.
        /// </summary>
        private bool _pause = true;
        /// <summary>
        /// Spawn count after which presence-map bubbles start fading out as their grow storyboards
        /// complete; compared with _imageId, which counts spawns since the last cleanup rather than
        /// images on screen.
        /// </summary>
        private const int MaxSimultaneousPeekerImages = 600;
        private const int PeekerImageWidth = 400;
        private const int PeekerImageHeight = 400;
        private const int GwlExStyle = -20;
        private const int WsExTransparent = 0x20;
        private const int WsExToolWindow = 0x80;
        /// <summary>
        /// Next suffix for image, transform and storyboard names; CleanupAndHideWindow resets it to
        /// 0 after unregistering the matching names.
        /// </summary>
        private float _imageId;
        /// <summary>
        /// Face count of the latest frame; DoTick fades the dots when it changes to or from zero,
        /// and CalculateOpacity scans four history entries per face.
        /// </summary>
        private int _currentNumberOfFaces;
        private bool _isPeekerPresenceMapOn;
        private bool _isBlurred;
        /// <summary>
        /// Top as given by SetBounds; ToggleMaximized derives the shown Top from it, so repeated
        /// toggles never add up.
        /// </summary>
        private double _realTopCoordinate;
        /// <summary>
        /// History of the 50 most recent bubble centres in window units, oldest at index 0; it
        /// stays at exactly 50 entries so CalculateOpacity can index down from 49.
        /// </summary>
        private readonly List<Point> _lastPosition;
        private DispatcherTimer _changingStateDispatcherTimer;
        /// <summary>
        /// Height of one dot-fade tile after the bitmap is scaled to the window width; see
        /// DoMoveWindowTo.
        /// </summary>
        private double _dotFadePixelDuiHeight;
        private BitmapImage _dotFadeBitmapImage;
        private BitmapImage _headBubbleImage;

        /// <summary>
        /// The default blur is the acrylic blur-behind accent, removed by setting the accent back
        /// to none.
        /// </summary>
        public PeekerWindow() : this(
            window => WindowAccentState.SetAccentState(window, WindowAccentState.AccentKind.AcrylicBlurBehind),
            window => WindowAccentState.SetAccentState(window, WindowAccentState.AccentKind.None))
        {
        }

        public PeekerWindow(Func<Window, bool> onBlur, Func<Window, bool> onUnblur)
        {
            InitializeComponent();
            _onBlur = onBlur;
            _onUnblur = onUnblur;
            // Pre-filled with 50 origin points so the history has full length before any face is
            // seen.
            _lastPosition = new List<Point>(50);
            for (var i = 0; i < 50; i++)
            {
                _lastPosition.Add(new Point(0.0, 0.0));
            }

            // Absolute viewport: the dot brush is laid out in window units over the whole window.
            dotBrush.Viewport = new Rect(0.0, 0.0, Width, Height);
            dotBrush.ViewportUnits = BrushMappingMode.Absolute;
        }

        private BitmapImage DotFadeBitmapImage
        {
            get
            {
                // Loaded on first use and frozen; CleanupAndHideWindow nulls the field, so the
                // next read loads it again.
                if (_dotFadeBitmapImage != null) return _dotFadeBitmapImage;
                _dotFadeBitmapImage = new BitmapImage(new Uri(DotFadeBitmapUri));
                _dotFadeBitmapImage.Freeze();
                return _dotFadeBitmapImage;
            }
            set => _dotFadeBitmapImage = value;
        }

        /// <summary>
        /// Side-mode bubble image, cached and reloaded like DotFadeBitmapImage; presence-map
        /// bubbles load the blue image instead.
        /// </summary>
        private BitmapImage HeadBubbleImage
        {
            get
            {
                if (_headBubbleImage != null) return _headBubbleImage;
                _headBubbleImage = new BitmapImage(new Uri(MyHeadBubbleBUri));
                _headBubbleImage.Freeze();
                return _headBubbleImage;
            }
            set => _headBubbleImage = value;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the work synchronously on the window's UI thread, so each public
        /// method returns only after its Do* counterpart has finished.
        /// </summary>
        public void Blur()
        {
            Dispatcher.Invoke(DoBlur);
        }

        public void Unblur()
        {
            Dispatcher.Invoke(DoUnBlur);
        }

        public void SetBounds(Rectangle diuBounds)
        {
            Dispatcher.Invoke(() => DoMoveWindowTo(diuBounds));
        }

        public void EnablePeekerPresenceMap(bool presenceMapOn)
        {
            Dispatcher.Invoke(() => DoSetPeekerPresenceMapOnOff(presenceMapOn));
        }

        public void EnablePeekerDetection(bool peekerDetectionOn)
        {
            Dispatcher.Invoke(() => DoSetPeekerDetectionOnOff(peekerDetectionOn));
        }

        /// <summary>
        /// An empty array counts as a frame with no faces and fades the dots out.
        /// </summary>
        public void SetFaceData(FaceData[] faceData)
        {
            Dispatcher.Invoke(() => DoTick(faceData));
        }

        public void Dismiss()
        {
            Dispatcher.Invoke(Close);
        }

        /// <summary>
        /// The peeker window blurs only through _onBlur; it has no cheaper method to switch to.
        /// </summary>
        public void SetBatterySaverStatus(bool batterySaverOn)
        {
        }

        /// <summary>
        /// Moves the window to its real top, shows and activates it, then applies the blur only if
        /// it is not already on.
        /// </summary>
        private void DoBlur()
        {
            ToggleMaximized(true);
            Show();
            if (_isBlurred)
            {
                return;
            }
            _isBlurred = _onBlur(this);
        }

        /// <summary>
        /// Removes the blur if it is on, shifts the window down one unit, and hides it only when
        /// neither the presence map nor detection still needs it.
        /// </summary>
        private void DoUnBlur()
        {
            if (_isBlurred)
            {
                _onUnblur(this);
                _isBlurred = false;
            }

            ToggleMaximized(false);

            if (ShouldHideWindow())
            {
                Hide();
            }
        }

        /// <summary>
        /// Hide only when no presence map is shown, no blur is on, and detection is paused or off.
        /// </summary>
        private bool ShouldHideWindow()
        {
            return !_isPeekerPresenceMapOn && !_isBlurred && _pause;
        }

        /// <remarks>
        /// If we want the window to be maximized we need to adjust top position since windows automatically resize and
        /// reposition the window when maximized so that it won't overlap monitors. Normally this isn't a problem but we use
        /// AllowTransparency which causes a bug in WPF where onScreenDisplay window states are incorrect (see: http://stackoverflow.com/a/26826042).
        /// To workaround this bug we can't use Maximize state and instead need to adjust top position.
        /// </remarks>
        private void ToggleMaximized(bool isBlurred)
        {
            // Blurred: the exact top from SetBounds; otherwise one unit lower, which takes the
            // place of leaving the maximized state as the remark explains.
            if (isBlurred)
            {
                Top = _realTopCoordinate;
                Activate();
            }
            else
            {
                Top = _realTopCoordinate + 1;
            }
        }

        /// <summary>
        /// Applies the bounds, then recomputes the dot-fade tile height and refreshes the dot brush
        /// so its viewport matches the new size.
        /// </summary>
        private void DoMoveWindowTo(Rectangle diuBounds)
        {
            Left = diuBounds.Left;
            Top = diuBounds.Top;
            Width = diuBounds.Width;
            Height = diuBounds.Height;
            _realTopCoordinate = Top;

            // A blurred window keeps its exact top; otherwise the one-unit offset is reapplied to
            // the new top.
            if (!_isBlurred)
            {
                ToggleMaximized(false);
            }

            // Scales the dot-fade bitmap to the window width: if Width is half the bitmap's pixel
            // width, the tile is half its pixel height. Reading DotFadeBitmapImage here reloads it
            // after a cleanup.
            var pixelSizeRatio =  Width / DotFadeBitmapImage.PixelWidth;
            _dotFadePixelDuiHeight = DotFadeBitmapImage.PixelHeight * pixelSizeRatio;

            if (_isPeekerPresenceMapOn)
            {
                dotBrush.Viewport = new Rect(0.0, 0.0, Width, Height);
            }
            else
            {
                // Even if no point is drawn, the background image has to be redrawn
                if (dotBrush.ImageSource != null)
                {
                    UpdateImageBrush();
                }
            }
        }

        private void DoSetPeekerPresenceMapOnOff(bool presenceMapOn)
        {
            // While paused only the flag is stored, and OpenChangedState or the next detection
            // switch-on reads it; a call arriving during a five-second transition also lands here.
            if (_pause)
            {
                _isPeekerPresenceMapOn = presenceMapOn;
            }
            else
            {
                // Switching modes pauses frames, fades the current mode's visuals over three
                // seconds, flips the flag, and lets a five-second timer reopen in the new mode.
                if (_isPeekerPresenceMapOn != presenceMapOn)
                {
                    _pause = true;

                    // Fade-away the current dots
                    if (_isPeekerPresenceMapOn)
                    {
                        MyPresenceMapShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));
                        dotBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));
                        foreach (var storyboard in _fadeOutStoryboards)
                        {
                            // Each stored fade-out storyboard fades its bubble to zero over five
                            // seconds, and its completion removes that bubble.
                            storyboard.Begin(this);
                        }
                    }
                    else
                    {
                        LeftShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));
                        RightShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));
                    }

                    _isPeekerPresenceMapOn = !_isPeekerPresenceMapOn;

                    // Register the dot-aplication after the animation
                    _changingStateDispatcherTimer = new DispatcherTimer();
                    _changingStateDispatcherTimer.Tick += OpenChangedState;
                    _changingStateDispatcherTimer.Interval = TimeSpan.FromSeconds(5);
                    _changingStateDispatcherTimer.Start();
                }
                else
                {
                    // The same mode was requested while running, for example from
                    // DoSetPeekerDetectionOnOff, so it reopens at once without a transition.
                    OpenChangedState(new object(), new EventArgs());
                }
            }
        }

        /// <summary>
        /// Switching off fades everything over one second and then cleans up; switching on
        /// unpauses, shows the window and reopens the current mode at once.
        /// </summary>
        private void DoSetPeekerDetectionOnOff(bool peekerDetectionOn)
        {
            if (!peekerDetectionOn)
            {
                _pause = true;
                // Cancels a pending mode transition so it cannot unpause after detection was
                // switched off.
                if (_changingStateDispatcherTimer != null)
                {
                    _changingStateDispatcherTimer.Tick -= OpenChangedState;
                    _changingStateDispatcherTimer.Stop();
                    _changingStateDispatcherTimer = null;
                }
                var duration = TimeSpan.FromSeconds(1);
                // Stop the dot transition and fade away whatever is there
                if (_isPeekerPresenceMapOn)
                {
                    MyPresenceMapShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, duration));
                }

                // Finishes the animations, hides the screen and memory is removed
                var deactivatePeekersAnimation = new DoubleAnimation(0, duration);
                // Only this animation triggers cleanup; the other fades share its one-second
                // duration, so they end together.
                deactivatePeekersAnimation.Completed += (sender, args) => CleanupAndHideWindow();

                // Fade away the animations
                LeftShadow.BeginAnimation(OpacityProperty, deactivatePeekersAnimation);
                RightShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, duration));
                dotBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(0, _turnOnOffFadeoutTime));
            }
            else
            {
                _pause = false;
                Show();
                dotBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(1, _turnOnOffFadeoutTime));
                // The flag is unchanged, so this takes the same-mode branch and calls
                // OpenChangedState immediately.
                DoSetPeekerPresenceMapOnOff(_isPeekerPresenceMapOn);
            }
        }

        /// <summary>
        /// Ends a pause: stops the transition timer if one is running, sets the dot brush for the
        /// current mode, and fades it in over three seconds.
        /// </summary>
        private void OpenChangedState(object sender, EventArgs e)
        {
            _pause = false;
            if (_changingStateDispatcherTimer != null)
            {
                _changingStateDispatcherTimer.Tick -= OpenChangedState;
                _changingStateDispatcherTimer.Stop();
                _changingStateDispatcherTimer = null;
            }
            if (_isPeekerPresenceMapOn)
            {
                // Unequal counts mean side-mode peekers without fade-out storyboards are still
                // listed; clearing them keeps the three lists index-aligned for presence-map
                // removal.
                if (_fadeOutStoryboards.Count != _fadeInStoryboards.Count)
                {
                    RemoveAllPeekers();
                }
                // The presence map uses the BigDots image stretched once over the whole window.
                dotBrush.ImageSource = new BitmapImage(new Uri(BigDotsUri));
                dotBrush.Viewport = new Rect(0.0, 0.0, Width, Height);
            }
            else
            {
                UpdateImageBrush();
            }
            dotBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(1, TimeSpan.FromSeconds(3)));
        }

        /// <summary>
        /// Tiles the dot-fade bitmap at full window width and _dotFadePixelDuiHeight tall,
        /// repeating it down the window.
        /// </summary>
        private void UpdateImageBrush()
        {
            dotBrush.ImageSource = DotFadeBitmapImage;
            dotBrush.Viewport = new Rect(0.0, 0.0, Width, _dotFadePixelDuiHeight);
            dotBrush.Stretch = Stretch.Uniform;
            dotBrush.TileMode = TileMode.Tile;
        }

        /// <summary>
        /// Runs when the one-second switch-off fade completes, and rechecks ShouldHideWindow
        /// because detection, blur or the presence map may have come back on meanwhile.
        /// </summary>
        private void CleanupAndHideWindow()
        {
            if (!ShouldHideWindow())
            {
                return;
            }
            RemoveAllPeekers();
            // Passing null removes the animations, so the opacities fall back to their base values
            // for the next run.
            LeftShadow.BeginAnimation(OpacityProperty, null);
            RightShadow.BeginAnimation(OpacityProperty, null);
            dotBrush.BeginAnimation(Brush.OpacityProperty, null);
            Hide();

            dotBrush.ImageSource = null;
            DotFadeBitmapImage = null;
            HeadBubbleImage = null;
            // Names run from 0 to _imageId - 1, and the FindName check skips ids that were never
            // registered. Unregistering first lets RegisterName reuse the same names after
            // _imageId restarts at 0, since registering a taken name throws.
            for (var i = 0; i <= _imageId; i++)
            {
                if (FindName("AnimatedScaleTransform" + i) != null)
                {
                    UnregisterName("AnimatedScaleTransform" + i);
                }
            }
            _imageId = 0;

            // Final memory removal
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Handles one frame: fades the dot brush when faces appear or vanish, spawns one bubble
        /// per face, and updates the shadows for the current mode.
        /// </summary>
        private void DoTick(FaceData[] faceData)
        {
            // DoTick keeps running while Detectors are being shut down
            if (_pause)
            {
                return;
            }

            // Fades out over one second when the last face leaves and fades in quickly when the
            // first face arrives; otherwise the opacity is left alone.
            if (faceData.Length == 0 && _currentNumberOfFaces != 0)
            {
                dotBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(1)));
            }
            else if (faceData.Length != 0 && _currentNumberOfFaces == 0)
            {
                dotBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(1, _turnOnOffFadeoutTime));
            }

            _currentNumberOfFaces = faceData.Length;

            var isLeftVisible = false;
            var isRightVisible = false;

            foreach (var face in faceData)
            {
                // Face centre in normalized camera coordinates. The camera view is mirrored on
                // screen, so a centre right of 0.5 lights the left shadow and one left of it
                // lights the right; exactly 0.5 lights neither.
                var x = face.X + face.Width / 2f;
                if (x > 0.5)
                {
                    isLeftVisible = true;
                }
                if (x < 0.5)
                {
                    isRightVisible = true;
                }
                var y = face.Y + face.Height / 2f;
                // Distance divided by 10 and clamped to 20..85 sets the bubble size in
                // SpawnPeeker; for example, 600 gives 60 and 2000 gives 85.
                var z = Math.Min(Math.Max(face.Distance / 10f, 20f), 85f);
                SpawnPeeker(x, y, z);
            }

            var fadeOutDuration = TimeSpan.FromSeconds(3);

            if (!_isPeekerPresenceMapOn)
            {
                AnimateOpacity(LeftShadow, isLeftVisible ? 0.75 : 0, fadeOutDuration);
                AnimateOpacity(RightShadow, isRightVisible ? 0.75 : 0, fadeOutDuration);
            }
            else
            {
                // The map shadow is started only after it has faded to zero, so a running
                // animation is not restarted every frame.
                if (faceData.Length != 0 && MyPresenceMapShadow.Opacity < double.Epsilon)
                {
                    AnimateOpacity(MyPresenceMapShadow, 0.4, fadeOutDuration);
                }
            }
        }

        /// <summary>
        /// Creates one bubble image at the face position, registers its scale transform by name,
        /// builds its grow-and-fade storyboard, and queues it to start when the image loads.
        /// </summary>
        private void SpawnPeeker(float xNormalized, float yNormalized, float z)
        {
            var width = (float)Width;
            var height = (float)Height;
            const float verticalOffset = 0.1f;
            const float horizontalOffset = 0.05f;

            // Unwind eye-tracker offsets
            var xFloat = verticalOffset + xNormalized * 8f / 10f;
            var yFloat = horizontalOffset + yNormalized * 18f / 20f;
            // Get coordinates from normalized data
            var x = (float)(width - xFloat * width);
            var y = (float)(yFloat * height);

            if (!_isPeekerPresenceMapOn)
            {
                // Create mirror peekers
                x = x < width / 2f ? x / 5f : width * 4f / 5f + x / 5f;
            }

            var peekerScaleTransform = new ScaleTransform(1, 1, PeekerImageWidth / 2, PeekerImageHeight / 2);
            var peekerImage = new Image
            {
                Name = "MyImage" + _imageId,
                Width = PeekerImageWidth,
                Height = PeekerImageHeight,
                Opacity = 0,
                Source = _isPeekerPresenceMapOn ? new BitmapImage(new Uri(HeadBubbleBlueUri)) : HeadBubbleImage,
                RenderTransform = peekerScaleTransform
            };
            // Registered in the window's name scope so the storyboard, begun with this window, can
            // find the transform by name.
            RegisterName("AnimatedScaleTransform" + _imageId, peekerScaleTransform);

            var dotImageAnimationTimeSpan = TimeSpan.FromSeconds(5);

            // Cannonball translation
            var sineAnimation = new SineEase();
            sineAnimation.EasingMode = EasingMode.EaseOut;
            // Scale grows by (75 - z) / 30 on top of a fixed range, so nearer faces draw bigger
            // bubbles: z 60 grows from 1.5 to 4.2 in side mode or to 3.0 in presence-map mode.
            var spawnAnimationX = new DoubleAnimation
            {
                EasingFunction = sineAnimation,
                From = 1 + (75 - z) / 30,
                To = (_isPeekerPresenceMapOn ? 2.5 : 3.7) + (75 - z) / 30,
                Duration = dotImageAnimationTimeSpan
            };
            var spawnAnimationY = new DoubleAnimation
            {
                EasingFunction = sineAnimation,
                From = 1 + (75 - z) / 30,
                To = (_isPeekerPresenceMapOn ? 2.5 : 3.7) + (75 - z) / 30,
                Duration = dotImageAnimationTimeSpan
            };

            // Fade away translation
            var opacityKeyFrame = new DoubleAnimationUsingKeyFrames();
            opacityKeyFrame.Duration = TimeSpan.FromSeconds(5);
            opacityKeyFrame.KeyFrames.Add(new SplineDoubleKeyFrame(
                0.7,
                KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5)),
                new KeySpline(0.0, 0.5, 0.5, 1.0)
                ));

            opacityKeyFrame.KeyFrames.Add(new SplineDoubleKeyFrame(
                _isPeekerPresenceMapOn ? CalculateOpacity(new Point(x, y)) : 0.3,
                KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4)),
                new KeySpline(0.5, 0.0, 0.5, 1.0)
                ));

            opacityKeyFrame.KeyFrames.Add(new SplineDoubleKeyFrame(
                _isPeekerPresenceMapOn ? CalculateOpacity(new Point(x, y)) : 0,
                KeyTime.FromTimeSpan(TimeSpan.FromSeconds(5)),
                new KeySpline(0.5, 0, 0.5, 1.0)
            ));

            // Attach animation to AnimatedScaleTransform
            Storyboard.SetTargetName(spawnAnimationX, "AnimatedScaleTransform" + _imageId);
            Storyboard.SetTargetName(spawnAnimationY, "AnimatedScaleTransform" + _imageId);
            Storyboard.SetTargetProperty(spawnAnimationX, new PropertyPath(ScaleTransform.ScaleXProperty));
            Storyboard.SetTargetProperty(spawnAnimationY, new PropertyPath(ScaleTransform.ScaleYProperty));

            // Attach animation to Image
            Storyboard.SetTarget(opacityKeyFrame, peekerImage);
            Storyboard.SetTargetProperty(opacityKeyFrame, new PropertyPath(OpacityProperty));

            // Add storyboard items
            var storyboard = new Storyboard();
            storyboard.Children.Add(opacityKeyFrame);
            storyboard.Children.Add(spawnAnimationX);
            storyboard.Children.Add(spawnAnimationY);
            storyboard.Completed += StoryboardComplete;
            storyboard.Name = "PeekerStoryboard" + _imageId;

            // For presence map the point should fade away after the storyboard is completed
            if (_isPeekerPresenceMapOn)
            {
                // Presence-map bubbles keep their end opacity until this storyboard starts, either
                // from StoryboardComplete past the spawn limit or from a mode switch; it then
                // fades them to zero over five seconds.
                var completeFadeAwayPresenceMap = new DoubleAnimation
                {
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                    To = 0,
                    Duration = new Duration(TimeSpan.FromSeconds(5))
                };
                Storyboard.SetTarget(completeFadeAwayPresenceMap, peekerImage);
                Storyboard.SetTargetProperty(completeFadeAwayPresenceMap, new PropertyPath(OpacityProperty));

                var completeFadeAwayPresenceMapStoryboard = new Storyboard();
                completeFadeAwayPresenceMapStoryboard.Children.Add(completeFadeAwayPresenceMap);
                completeFadeAwayPresenceMapStoryboard.Completed += FadeAwayPeekerPresenceStoryboardComplete;
                completeFadeAwayPresenceMapStoryboard.Name = "FadeAwayPeekerPresenceStoryboard" + _imageId;
                _fadeOutStoryboards.Add(completeFadeAwayPresenceMapStoryboard);
            }

            // Add storyboard
            _imageId++;
            // _imageId is already advanced, but the names above used the old value; _images and
            // _fadeInStoryboards get this peeker's entries at the same index.
            _fadeInStoryboards.Add(storyboard);
            _images.Add(peekerImage);
            // The storyboard starts in ImageLoaded, once the image is in the visual tree.
            peekerImage.Loaded += ImageLoaded;
            MyCanvas.Children.Add(peekerImage);
            // Centres the 400-unit square image on (x, y).
            Canvas.SetLeft(peekerImage, x - (peekerImage.Width / 2));
            Canvas.SetTop(peekerImage, y - (peekerImage.Width / 2));
            // Drops the oldest entry so the history stays at 50 after appending.
            if (_lastPosition.Count >= 50)
            {
                _lastPosition.RemoveAt(0);
            }
            _lastPosition.Add(new Point(x, y));
        }

        /// <summary>
        /// Scores a presence-map point by its nearness to recent bubbles. It scans the last 4 ×
        /// face-count history entries, keeps the smallest distance (capped at the window width),
        /// and returns 1 − distance / (width / 5). With width 1920, a distance of 192 gives 1 − 192
        /// / 384 = 0.5, and 384 or more gives 0 or less. It runs before the new point is appended.
        /// </summary>
        private float CalculateOpacity(Point p)
        {
            var width = (float)Width;
            var minimumDistance = width;
            // The max different child is of 4 (otherwise this is a per user configuration but it is extremely unlikely not to be 4)
            for (var i = 49; i > 49 - 4 * _currentNumberOfFaces; i--)
            {
                var distance = (float)(Point.Subtract(p, _lastPosition[i]).Length);
                if (distance < minimumDistance)
                {
                    minimumDistance = distance;
                }
            }

            // Guards the division when the window has no width.
            if (width / 5 < float.Epsilon)
            {
                return 0;
            }
            return 1 - minimumDistance / (width / 5);
        }

        /// <summary>
        /// Starts the storyboard at the loaded image's index, using the window as the name scope
        /// for the registered transforms.
        /// </summary>
        private void ImageLoaded(object sender, RoutedEventArgs e)
        {
            ((Image)sender).Loaded -= ImageLoaded;
            for (var i = 0; i < _images.Count; i++)
            {
                if (_images[i] != sender) continue;
                _fadeInStoryboards[i].Begin(this);
            }
        }

        /// <summary>
        /// Fade out and delete opacity storyboard after 5 seconds.
        /// </summary>
        private void StoryboardComplete(object sender, EventArgs e)
        {
            // In side mode a finished grow-and-fade takes its image and storyboard off the canvas
            // and out of both lists. While paused nothing is removed here; RemoveAllPeekers does
            // that during cleanup or on entering presence-map mode.
            if (!_isPeekerPresenceMapOn)
            {
                if (_pause == false)
                {
                    for (var i = _fadeInStoryboards.Count - 1; i >= 0; i--)
                    {
                        // The sender is the storyboard's clock, and its timeline name identifies
                        // which list entry finished.
                        if (_fadeInStoryboards[i].Name != ((ClockGroup)sender).Timeline.Name) continue;
                        MyCanvas.Children.Remove(_images[i]);
                        _fadeInStoryboards[i].Completed -= StoryboardComplete;
                        _fadeInStoryboards[i].Remove();
                        _fadeInStoryboards.RemoveAt(i);
                        _images[i].Loaded -= ImageLoaded;
                        _images.RemoveAt(i);
                    }
                }
            }
            else
            {
                // In presence-map mode a bubble below the spawn limit keeps its end opacity; past
                // the limit the matching fade-out starts, and its completion later removes the
                // bubble.
                if (_imageId >= MaxSimultaneousPeekerImages)
                {
                    for (var i = 0; i < _fadeOutStoryboards.Count; i++)
                    {
                        if (_fadeInStoryboards[i].Name != ((ClockGroup) sender).Timeline.Name) continue;
                        _fadeOutStoryboards[i].Begin(this);
                    }
                }
            }
        }

        /// <summary>
        /// Last animation in case of presence mode
        /// </summary>
        private void FadeAwayPeekerPresenceStoryboardComplete(object sender, EventArgs e)
        {
            // Removes the faded bubble and the same index from all three lists; going backwards
            // keeps the lower indexes valid while removing.
            for (var i = _fadeOutStoryboards.Count - 1; i >= 0 ; i--)
            {
                if (_fadeOutStoryboards[i].Name != ((ClockGroup)sender).Timeline.Name) continue;
                MyCanvas.Children.Remove(_images[i]);
                _fadeInStoryboards[i].Completed -= StoryboardComplete;
                _fadeInStoryboards[i].Remove();
                _fadeOutStoryboards[i].Completed -= FadeAwayPeekerPresenceStoryboardComplete;
                _fadeOutStoryboards[i].Remove();
                _images[i].Loaded -= ImageLoaded;
                _images.RemoveAt(i);
                _fadeInStoryboards.RemoveAt(i);
                _fadeOutStoryboards.RemoveAt(i);
            }
        }

        /// <summary>
        /// Clears every peeker from the canvas and the lists, newest first; side-mode peekers have
        /// no fade-out entry, so that part is skipped for indexes past its count.
        /// </summary>
        private void RemoveAllPeekers()
        {
            for (var i = _fadeInStoryboards.Count - 1; i >= 0; i--)
            {
                MyCanvas.Children.Remove(_images[i]);
                _fadeInStoryboards[i].Completed -= StoryboardComplete;
                _fadeInStoryboards[i].Remove();
                _fadeInStoryboards.RemoveAt(i);
                _images[i].Loaded -= ImageLoaded;
                _images.RemoveAt(i);
                if (i >= _fadeOutStoryboards.Count)
                {
                    continue;
                }
                _fadeOutStoryboards[i].Completed -= FadeAwayPeekerPresenceStoryboardComplete;
                _fadeOutStoryboards[i].Remove();
                _fadeOutStoryboards.RemoveAt(i);
            }
        }

        /// <summary>
        /// Runs once the native window handle exists, the first point where extended styles can be
        /// set; OR-ing keeps the styles already present.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            User32Facade user32 = new User32();
            var extendedStyle = user32.GetWindowLong(hWnd, GwlExStyle);

            // Make this window transparent against window input events and a tool window (not in taskbar)
            user32.SetWindowLong(hWnd, GwlExStyle, extendedStyle | WsExTransparent | WsExToolWindow);
        }

        /// <summary>
        /// Animates from the current value to the target, replacing any opacity animation already
        /// running.
        /// </summary>
        private void AnimateOpacity(IAnimatable animatable, double targetOpacity, TimeSpan duration)
        {
            animatable.BeginAnimation(OpacityProperty, new DoubleAnimation(targetOpacity, duration));
        }
    }
}
