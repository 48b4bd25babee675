/*
 * Draws a full-screen overlay that marks where faces are detected around the user, with two
 * drawing modes: side shadows and edge-squeezed bubbles, or a presence map of bubbles across the
 * screen. Each Tick call turns every reported face into a head-bubble image on MyCanvas, driven by
 * a 5-second storyboard that scales and fades it. The images and their storyboards sit in parallel
 * lists matched by index, and each scale transform is registered under a name numbered by
 * _imageID. The _bPause and _bHide flags gate all of this: detection on/off, the timed mode switch
 * and the delayed cleanup that hides the window and drops its cached bitmaps all work through
 * them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    /// <summary>
    /// Interaction logic for PeekerWindow.xaml
    /// </summary>
    public partial class PeekerWindow : Window
    {
        /// <summary>
        /// In presence-map mode, once _imageID reaches this count, each peeker whose main
        /// storyboard completes starts its matching fade-out storyboard; below it, presence-map
        /// bubbles stay on the canvas.
        /// </summary>
        private const int _maxSimultaneousPeekerImages = 600;
        private readonly WindowsAcrylicBlur _acrylicBlur;
        /// <summary>
        /// Delay before CleanupAndHideWindow runs, slightly longer than the 1-second shadow fade
        /// started when detection is switched off.
        /// </summary>
        private readonly TimeSpan _cleanupTime = TimeSpan.FromSeconds(1.1);
        /// <summary>
        /// Numbers the names of each new image, storyboard and scale transform. It only grows while
        /// peekers are spawned, and only CleanupAndHideWindow sets it back to 0.
        /// </summary>
        private int _imageID;
        /// <summary>
        /// Face count from the previous Tick; used to spot the none-to-some and some-to-none
        /// changes, and to set how many recent positions CalculateOpacity checks.
        /// </summary>
        private int _currentNumberOfFaces;
        /// <summary>
        /// True selects presence-map drawing, false selects side shadows with bubbles pushed to the
        /// screen edges.
        /// </summary>
        private bool _bPeekerPresenceMap;
        private DispatcherTimer _changingStateDispatcherTimer;
        private readonly TimeSpan _turnOnOffFadeoutTime = TimeSpan.FromSeconds(0.1f);
        private double _dotFadePixelDuiHeight;
        private BitmapImage _dotFadeBitmapImage;
        private BitmapImage _headBubbleImage;

        /// <summary>
        /// Entry i of this list, _arrImages and (in presence-map mode) _arrFadeOutStoryboards
        /// belong to the same peeker, so every removal must take the same index from each list.
        /// </summary>
        private readonly List<Storyboard> _arrFadeInStoryboards = new List<Storyboard>();
        private readonly List<Storyboard> _arrFadeOutStoryboards = new List<Storyboard>();
        private readonly List<Image> _arrImages = new List<Image>();
        private const int _peekerImageWidth = 400;
        private const int _peekerImageHeight = 400;
        /// <summary>
        /// Holds the centres of the most recent peekers, oldest first, and is kept at exactly 50
        /// entries.
        /// </summary>
        private readonly List<Point> _arrLastPos = new List<Point>(50);

        /// <summary>
        /// Starts true, so Tick does nothing until detection is switched on. It is also set during
        /// a mode switch and cleared by OpenChangedState.
        /// </summary>
        private bool _bPause = true;

        /// <summary>
        /// Read by the delayed cleanup when it runs, so switching detection back on within the
        /// delay stops the window from being hidden.
        /// </summary>
        private bool _bHide = true;

        public PeekerWindow()
        {
            InitializeComponent();
            _acrylicBlur = new WindowsAcrylicBlur();
            // Prefilling 50 points lets CalculateOpacity index 49 downward from the first spawn,
            // and keeps the remove-then-add in SpawnPeeker at a constant length.
            for (var i = 0; i < 50; i++)
                _arrLastPos.Add(new Point(0, 0));
            // Absolute viewport units make the brush tile size a pixel-like rectangle;
            // MoveWindowTo and UpdateImageBrush later replace this rectangle.
            MyImageBrush.Viewport = new Rect(0, 0, Width, Height);
            MyImageBrush.ViewportUnits = BrushMappingMode.Absolute;
        }

        /// <summary>
        /// Loads the tiling dot image on first use. Freezing makes it read-only and usable from any
        /// thread, and setting null lets cleanup drop it so the next read loads it again.
        /// </summary>
        private BitmapImage DotFadeBitmapImage
        {
            get
            {
                if (_dotFadeBitmapImage == null)
                {
                    _dotFadeBitmapImage = new BitmapImage();
                    _dotFadeBitmapImage.BeginInit();
                    _dotFadeBitmapImage.UriSource = new Uri("pack://application:,,,/Tobii.EyeX.Interaction.Modules.Presence;component/Assets/Peeker/DotFade5120x19.png");
                    _dotFadeBitmapImage.EndInit();
                    _dotFadeBitmapImage.Freeze();
                }

                return _dotFadeBitmapImage;
            }

            set
            {
                _dotFadeBitmapImage = value;
            }
        }
        /// <summary>
        /// Cached bubble image for side-shadow mode, loaded, frozen and released the same way as
        /// DotFadeBitmapImage; presence-map bubbles load a separate image for each spawn.
        /// </summary>
        private BitmapImage HeadBubbleImage
        {
            get
            {
                if (_headBubbleImage == null)
                {
                    _headBubbleImage = new BitmapImage();
                    _headBubbleImage.BeginInit();
                    _headBubbleImage.UriSource = new Uri("pack://application:,,,/Tobii.EyeX.Interaction.Modules.Presence;component/Assets/Peeker/MyHeadBubbleB.png");
                    _headBubbleImage.EndInit();
                    _headBubbleImage.Freeze();
                }

                return _headBubbleImage;
            }

            set
            {
                _headBubbleImage = value;
            }
        }

        public bool Blur()
        {
            // The window is shown before the blur is applied; the caller gets the blur helper's
            // success value.
            Show();
            return _acrylicBlur.EnableBlur(this);
        }

        public bool UnBlur()
        {
            // Cleanup is scheduled only while detection is off. The check is repeated inside
            // CleanupAndHideWindow when the delay ends.
            if (_bHide)
                Task.Delay(_cleanupTime).ContinueWith(t => CleanupAndHideWindow());
            return _acrylicBlur.DisableBlur(this);
        }

        public void MoveWindowTo(ScreenInformation trackedScreen)
        {
            // Places the window over the tracked screen's bounds in device-independent units.
            var peekerRectangle = trackedScreen.GetDiuScreenBounds().ToSystemDrawingRectangle();
            Left = peekerRectangle.Left;
            Top = peekerRectangle.Top;
            Width = peekerRectangle.Width;
            Height = peekerRectangle.Height - 1;

            // Scales the dot image's pixel height by the same factor that stretches its width to
            // the window. For example, a 1920-wide window and a 3840×20 bitmap give 0.5, so each
            // tile row is 10 units high.
            var dotFadeWidthFraction = Width / DotFadeBitmapImage.PixelWidth;
            _dotFadePixelDuiHeight = DotFadeBitmapImage.PixelHeight * dotFadeWidthFraction;

            // Presence map uses a single window-sized tile; side-shadow mode refreshes the strip
            // tiling only if a brush image is already set.
            if (_bPeekerPresenceMap)
                MyImageBrush.Viewport = new Rect(0, 0, Width, Height);
            else
            {
                if (MyImageBrush.ImageSource != null)
                    UpdateImageBrush();
            }
        }

        public void SetPeekerPresenceMapOnOff(bool bState)
        {
            // While paused, only the wanted mode is stored; SetPeekerDetectionOnOff(true) applies
            // it later.
            if (_bPause)
            {
                _bPeekerPresenceMap = bState;
                return;
            }

            if (_bPeekerPresenceMap != bState)
            {
                // Pausing stops Tick from spawning during the 3-second fade-out of the old mode
                // and the 5-second timer that follows it.
                _bPause = true;
                if (_bPeekerPresenceMap)
                {
                    MyPresenceMapShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));
                    MyImageBrush.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));
                    // Presence-map bubbles fade out through their own fade storyboards, whose
                    // Completed handler removes them from the canvas and the lists.
                    for (var i = 0; i < _arrFadeOutStoryboards.Count; i++)
                        _arrFadeOutStoryboards[i].Begin(this);
                }
                else
                {
                    RemoveAllPeekers();
                    LeftShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));
                    RightShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));
                }
                _bPeekerPresenceMap = !_bPeekerPresenceMap;

                // After 5 seconds OpenChangedState ends the pause and sets the brush for the new
                // mode. A second change while paused only updates the flag, so it never starts a
                // second timer.
                _changingStateDispatcherTimer = new DispatcherTimer();
                _changingStateDispatcherTimer.Tick += OpenChangedState;
                _changingStateDispatcherTimer.Interval = new TimeSpan(0, 0, 5);
                _changingStateDispatcherTimer.Start();
            }
            else
            {
                // No mode change: this resumes at once with the current mode's brush. The enable
                // path relies on this step.
                OpenChangedState(new object(), new EventArgs());
            }
        }

        public void SetPeekerDetectionOnOff(bool bState)
        {
            if (!bState)
            {
                // Setting both flags first stops new spawns right away and lets the scheduled
                // cleanup go ahead when its delay ends.
                _bHide = true;
                _bPause = true;
                // The cleanup continuation runs on a thread-pool thread, which is why
                // CleanupAndHideWindow marshals its UI work through the Dispatcher.
                Task.Delay(_cleanupTime).ContinueWith(t => CleanupAndHideWindow());
                if (_bPeekerPresenceMap)
                    MyPresenceMapShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(1)));
                LeftShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(1)));
                RightShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(1)));
                MyImageBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(0, _turnOnOffFadeoutTime));
            }
            else
            {
                _bHide = false;
                _bPause = false;
                Show();
                MyImageBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(1, _turnOnOffFadeoutTime));
                // Detection is now unpaused, so this applies the stored mode; with an unchanged
                // flag it goes straight to OpenChangedState.
                SetPeekerPresenceMapOnOff(_bPeekerPresenceMap);
            }
        }

        /// <summary>
        /// Used as the 5-second timer's Tick handler and also called directly; it unhooks and drops
        /// the timer so each mode change fires it once.
        /// </summary>
        private void OpenChangedState(object sender, EventArgs e)
        {
            _bPause = false;
            if (_changingStateDispatcherTimer != null)
            {
                _changingStateDispatcherTimer.Tick -= OpenChangedState;
                _changingStateDispatcherTimer.Stop();
                _changingStateDispatcherTimer = null;
            }

            if (_bPeekerPresenceMap)
            {
                // The presence map uses a separate full-window dot image that is loaded fresh here
                // each time rather than cached.
                MyImageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Tobii.EyeX.Interaction.Modules.Presence;component/Assets/Peeker/BigDots.png"));
                MyImageBrush.Viewport = new Rect(0, 0, Width, Height);
            }
            else
            {
                UpdateImageBrush();
            }
            // Fades the brush in over 3 seconds from whatever opacity it has, including 0 after a
            // mode switch.
            MyImageBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(1, TimeSpan.FromSeconds(3)));
        }

        private void UpdateImageBrush()
        {
            // Tiles the dot image in strips that span the window width and _dotFadePixelDuiHeight
            // in height, repeating them down the window.
            MyImageBrush.ImageSource = DotFadeBitmapImage;
            MyImageBrush.Viewport = new Rect(0, 0, Width, _dotFadePixelDuiHeight);
            MyImageBrush.Stretch = Stretch.Uniform;
            MyImageBrush.TileMode = TileMode.Tile;
        }

        private void CleanupAndHideWindow()
        {
            // Skipped when detection was switched back on before the delay ended.
            if (_bHide)
            {
                Dispatcher.Invoke(() =>
                {
                    RemoveAllPeekers();
                    // Passing null removes the running opacity animations, so the elements return
                    // to their base values.
                    LeftShadow.BeginAnimation(OpacityProperty, null);
                    RightShadow.BeginAnimation(OpacityProperty, null);
                    MyImageBrush.BeginAnimation(Brush.OpacityProperty, null);
                    Hide();
                    MyImageBrush.ImageSource = null;
                    DotFadeBitmapImage = null;
                    HeadBubbleImage = null;
                    // Peekers removed by RemoveAllPeekers keep their registered names, so every id
                    // up to the counter is checked and unregistered if still present before the
                    // counter goes back to 0.
                    for (var i = 0; i <= _imageID; i++)
                        if (FindName("AnimatedScaleTransform" + i) != null)
                            UnregisterName("AnimatedScaleTransform" + i);
                    _imageID = 0;
                });

                // Forces a collection after the bitmaps and canvas images have been released.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        public void Tick(Tobii.Tech.NETCommon.TrackingDevice.API.FaceData[] faceData)
        {
            // Paused covers both detection off and the time during a mode switch; any faces
            // reported then are dropped.
            if (_bPause)
                return;

            // The brush fades out over 1 second when the last face goes away and back in over 0.1
            // seconds when faces reappear; a steady count leaves it alone.
            if (faceData.Length == 0 && _currentNumberOfFaces != 0)
            {
                MyImageBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(1)));
            }
            else if (faceData.Length != 0 && _currentNumberOfFaces == 0)
            {
                MyImageBrush.BeginAnimation(Brush.OpacityProperty, new DoubleAnimation(1, _turnOnOffFadeoutTime));
            }

            _currentNumberOfFaces = faceData.Length;
            var bShowLeftShadow = false;
            var bShowRightShadow = false;

            for (var i = 0; i < faceData.Length; i++)
            {
                // Distance divided by 10 and clamped to 20–85. This value sets how much
                // SpawnPeeker adds to the bubble scale.
                var z = faceData[i].Distance / 10f;
                z = Math.Min(Math.Max(z, 20f), 85f);
                // Face box centre in the normalised coordinates the face data uses. A centre above
                // 0.5 lights the left shadow and one below lights the right; exactly 0.5 lights
                // neither.
                var xNormalized = faceData[i].X + faceData[i].Width / 2f;
                var yNormalized = faceData[i].Y + faceData[i].Height / 2f;

                if (xNormalized > 0.5)
                    bShowLeftShadow = true;
                if (xNormalized < 0.5)
                    bShowRightShadow = true;

                SpawnPeeker(xNormalized, yNormalized, z);
            }

            // Every Tick restarts both shadow animations towards 0.75 or 0, so shadows follow the
            // latest set of faces. An empty array fades both out.
            if (!_bPeekerPresenceMap)
            {
                if (bShowLeftShadow)
                    LeftShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0.75, TimeSpan.FromSeconds(3)));
                else
                    LeftShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));

                if (bShowRightShadow)
                    RightShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0.75, TimeSpan.FromSeconds(3)));
                else
                    RightShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(3)));
            }
            else
            {
                // The presence-map shadow fades in only from a fully transparent state, so it is
                // not restarted on every Tick.
                if (faceData.Length != 0 && MyPresenceMapShadow.Opacity == 0)
                    MyPresenceMapShadow.BeginAnimation(OpacityProperty, new DoubleAnimation(0.4, TimeSpan.FromSeconds(3)));
            }
        }

        private void SpawnPeeker(float xNormalized, float yNormalized, float z)
        {
            var width = (float)Width;
            var height = (float)Height;

            const float imageXOffsetMeters = 0.1f;
            const float imageYOffsetMeters = 0.05f;
            // Maps the normalised centre into 0.1–0.9 horizontally and 0.05–0.95 vertically, and
            // mirrors x. For example, with width 1920 and x 0.25: 0.1 + 0.2 = 0.3, so x becomes
            // 1920 − 576 = 1344.
            var imageWidthMeters = imageXOffsetMeters + xNormalized * 8 / 10;
            var imageHeightMeters = imageYOffsetMeters + yNormalized * 18 / 20;

            var xWithOffset = (float)(width - imageWidthMeters * width);
            var yWithOffset = (float)(imageHeightMeters * height);

            if (!_bPeekerPresenceMap)
                xWithOffset = xWithOffset < width / 2 ? xWithOffset / 5 : (width * 4 / 5 + xWithOffset / 5);

            var image = new Image();
            image.Name = "MyImage" + _imageID;
            image.Width = _peekerImageWidth;
            image.Height = _peekerImageHeight;
            image.Opacity = 0;
            if (_bPeekerPresenceMap)
                image.Source = new BitmapImage(new Uri("pack://application:,,,/Tobii.EyeX.Interaction.Modules.Presence;component/Assets/Peeker/MyHeadBubbleBlue.png"));
            else
                image.Source = HeadBubbleImage;

            var easingFunction = new SineEase { EasingMode = EasingMode.EaseOut };

            // Closer faces get larger bubbles: the scale offset is (75 − z)/30. At z 45 this is
            // +1, so side mode grows from 2 to 4.7; across the 20–85 clamp the offset runs from
            // +1.83 down to −0.33.
            var scaleAnimationX = new DoubleAnimation
            {
                EasingFunction = easingFunction,
                From = (_bPeekerPresenceMap ? 1.0 : 1.0) + (75.0 - z) / 30,
                To = (_bPeekerPresenceMap ? 2.5 : 3.7) + (75.0 - z) / 30,
                Duration = new Duration(TimeSpan.FromSeconds(5))
            };
            var scaleAnimationY = new DoubleAnimation
            {
                EasingFunction = easingFunction,
                From = (_bPeekerPresenceMap ? 1 : 1) + (75 - z) / 30,
                To = (_bPeekerPresenceMap ? 2.5 : 3.7) + (75 - z) / 30,
                Duration = new Duration(TimeSpan.FromSeconds(5))
            };
            // Scales about the centre of the 400×400 image. The name is registered on the window
            // so that Storyboard.Begin(this) can resolve the scale animations' target name.
            var scaleTransform = new ScaleTransform(1, 1, _peekerImageWidth / 2, _peekerImageHeight / 2);
            image.RenderTransform = scaleTransform;
            RegisterName("AnimatedScaleTransform" + _imageID, scaleTransform);
            var opacity = new DoubleAnimationUsingKeyFrames
            {
                Duration = TimeSpan.FromSeconds(5)
            };
            // Opacity rises to 0.7 by 0.5 s. Side mode then drops to 0.3 at 4 s and 0 at 5 s.
            // Presence map holds at a value that depends on nearby recent peekers, so the bubble
            // stays visible after the storyboard ends.
            opacity.KeyFrames.Add(new SplineDoubleKeyFrame(0.7, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(.5)), new KeySpline(0, .5, .5, 1)));
            opacity.KeyFrames.Add(new SplineDoubleKeyFrame(_bPeekerPresenceMap ? CalculateOpacity(new Point(xWithOffset, yWithOffset)) : 0.3, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4)), new KeySpline(.5, 0, .5, 1)));
            opacity.KeyFrames.Add(new SplineDoubleKeyFrame(_bPeekerPresenceMap ? CalculateOpacity(new Point(xWithOffset, yWithOffset)) : 0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(5)), new KeySpline(.5, 0, .5, 1)));
            Storyboard.SetTargetName(scaleAnimationX, "AnimatedScaleTransform" + _imageID);
            Storyboard.SetTargetName(scaleAnimationY, "AnimatedScaleTransform" + _imageID);
            Storyboard.SetTargetProperty(scaleAnimationX, new PropertyPath(ScaleTransform.ScaleXProperty));
            Storyboard.SetTargetProperty(scaleAnimationY, new PropertyPath(ScaleTransform.ScaleYProperty));
            Storyboard.SetTarget(opacity, image);
            Storyboard.SetTargetProperty(opacity, new PropertyPath(OpacityProperty));

            var furtherMove = new Storyboard();
            furtherMove.Children.Add(opacity);
            furtherMove.Children.Add(scaleAnimationX);
            furtherMove.Children.Add(scaleAnimationY);
            furtherMove.Completed += StoryboardComplete;
            // The storyboard name carries the id so the completion handlers can find this peeker's
            // list index from the finished clock's timeline name.
            furtherMove.Name = "PeekerStoryboard" + _imageID;

            // Only presence-map peekers get a fade-out storyboard. It animates from the current
            // opacity to 0 over 5 seconds, and its completion removes the peeker.
            if (_bPeekerPresenceMap)
            {
                var easingFunction2 = new SineEase { EasingMode = EasingMode.EaseInOut };
                var fadeAwayOpactity = new DoubleAnimation
                {
                    EasingFunction = easingFunction2,
                    To = 0,
                    Duration = new Duration(TimeSpan.FromSeconds(5))
                };
                Storyboard.SetTarget(fadeAwayOpactity, image);
                Storyboard.SetTargetProperty(fadeAwayOpactity, new PropertyPath(OpacityProperty));
                var peekerPresenceStoryboard = new Storyboard();
                peekerPresenceStoryboard.Children.Add(fadeAwayOpactity);
                peekerPresenceStoryboard.Completed += FadeAwayPeekerPresenceStoryboardComplete;
                peekerPresenceStoryboard.Name = "FadeAwayPeekerPresenceStoryboard" + _imageID;
                _arrFadeOutStoryboards.Add(peekerPresenceStoryboard);
            }

            _imageID++;

            _arrFadeInStoryboards.Add(furtherMove);
            _arrImages.Add(image);

            // The storyboard starts from ImageLoaded, after the image has been added to the canvas
            // and loaded.
            image.Loaded += ImageLoaded;
            MyCanvas.Children.Add(image);

            Canvas.SetLeft(image, xWithOffset - image.Width / 2);
            // Offsets by half the 400-unit size so the bubble is centred on the computed point.
            Canvas.SetTop(image, yWithOffset - image.Width / 2);

            // The list always holds 50 entries, so this drops the oldest before adding the new
            // centre. CalculateOpacity has already run by then, so it compares against earlier
            // peekers only.
            if (_arrLastPos.Count >= 50)
                _arrLastPos.RemoveAt(0);
            _arrLastPos.Add(new Point(xWithOffset, yWithOffset));
        }

        /// <summary>
        /// Finds the distance to the nearest of the last 4×faces stored centres (starting from a
        /// window width) and maps it as 1 − distance/(width/5). For example, width 1920 and nearest
        /// distance 96 give 1 − 96/384 = 0.75; distances of width/5 or more give 0 or less.
        /// </summary>
        private float CalculateOpacity(Point p)
        {
            var width = (float)Width;
            var length = width;
            for (var i = 49; i > 49 - 4 * _currentNumberOfFaces; i--)
            {
                var j = (float)Point.Subtract(p, _arrLastPos[i]).Length;
                if (j < length)
                    length = j;
            }

            return 1 - length / (width / 5);
        }

        /// <summary>
        /// Unhooks itself so a reload does not restart the storyboard, then starts the storyboard
        /// stored at the same index as the loaded image.
        /// </summary>
        private void ImageLoaded(object sender, RoutedEventArgs e)
        {
            ((Image)sender).Loaded -= ImageLoaded;
            for (var i = 0; i < _arrImages.Count; i++)
            {
                if (_arrImages[i] == sender)
                {
                    _arrFadeInStoryboards[i].Begin(this);
                }
            }
        }

        /// <summary>
        /// The sender is the storyboard's clock, and its timeline name identifies the peeker. In
        /// side mode the finished peeker is removed unless paused; while paused, RemoveAllPeekers
        /// or cleanup removes it instead.
        /// </summary>
        private void StoryboardComplete(object sender, EventArgs e)
        {
            if (!_bPeekerPresenceMap)
            {
                if (!_bPause)
                {
                    for (var i = _arrFadeInStoryboards.Count - 1; i >= 0; i--)
                    {
                        if (_arrFadeInStoryboards[i].Name == ((ClockGroup)sender).Timeline.Name)
                        {
                            MyCanvas.Children.Remove(_arrImages[i]);
                            _arrFadeInStoryboards[i].Completed -= StoryboardComplete;
                            _arrFadeInStoryboards[i].Remove();
                            _arrImages[i].Loaded -= ImageLoaded;
                            // Recovers the numeric id from the image name so the matching
                            // scale-transform name can be unregistered.
                            UnregisterName("AnimatedScaleTransform" + _arrImages[i].Name.Substring("MyImage".Length));
                            _arrImages.RemoveAt(i);
                            _arrFadeInStoryboards.RemoveAt(i);
                        }
                    }
                }
            }
            else
            {
                // Presence-map bubbles are left in place until the spawn counter passes the limit;
                // after that each finished bubble starts its fade-out, and
                // FadeAwayPeekerPresenceStoryboardComplete removes it.
                if (_imageID >= _maxSimultaneousPeekerImages)
                {
                    for (var i = 0; i < _arrFadeOutStoryboards.Count; i++)
                        if (_arrFadeInStoryboards[i].Name == ((ClockGroup)sender).Timeline.Name)
                            _arrFadeOutStoryboards[i].Begin(this);
                }
            }
        }

        private void FadeAwayPeekerPresenceStoryboardComplete(object sender, EventArgs e)
        {
            // Walks backwards so RemoveAt keeps the unvisited indices valid, and removes the entry
            // at the same index from all three lists.
            for (var i = _arrFadeOutStoryboards.Count - 1; i >= 0; i--)
            {
                if (_arrFadeOutStoryboards[i].Name == ((ClockGroup)sender).Timeline.Name)
                {
                    MyCanvas.Children.Remove(_arrImages[i]);
                    _arrFadeInStoryboards[i].Completed -= StoryboardComplete;
                    _arrFadeInStoryboards[i].Remove();
                    _arrFadeOutStoryboards[i].Completed -= FadeAwayPeekerPresenceStoryboardComplete;
                    _arrFadeOutStoryboards[i].Remove();
                    _arrImages[i].Loaded -= ImageLoaded;
                    UnregisterName("AnimatedScaleTransform" + _arrImages[i].Name.Substring("MyImage".Length));
                    _arrImages.RemoveAt(i);
                    _arrFadeInStoryboards.RemoveAt(i);
                    _arrFadeOutStoryboards.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Clears every peeker from the canvas and the lists, from the end. The fade-out list is
        /// shorter when peekers were spawned in side mode, hence the bounds check. Scale-transform
        /// names stay registered.
        /// </summary>
        private void RemoveAllPeekers()
        {
            for (var i = _arrFadeInStoryboards.Count - 1; i >= 0; i--)
            {
                MyCanvas.Children.Remove(_arrImages[i]);
                _arrFadeInStoryboards[i].Completed -= StoryboardComplete;
                _arrFadeInStoryboards[i].Remove();
                _arrFadeInStoryboards.RemoveAt(i);
                _arrImages[i].Loaded -= ImageLoaded;
                _arrImages.RemoveAt(i);
                if (i < _arrFadeOutStoryboards.Count)
                {
                    _arrFadeOutStoryboards[i].Completed -= FadeAwayPeekerPresenceStoryboardComplete;
                    _arrFadeOutStoryboards[i].Remove();
                    _arrFadeOutStoryboards.RemoveAt(i);
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // GWL_EXSTYLE index plus the WS_EX_TRANSPARENT and WS_EX_TOOLWINDOW extended style
            // bits from the Win32 API.
            const int gwlExstyle = -20;
            const int wsExTransparent = 0x20;
            const int wsExToolwindow = 0x80;

            base.OnSourceInitialized(e);
            // The native handle exists only once the source is initialised, which is why this runs
            // here, after the base call.
            var hWnd = new WindowInteropHelper(this).Handle;
            User32Facade user32 = new User32();
            var extendedStyle = user32.GetWindowLong(hWnd, gwlExstyle);
            // Adds the transparent and tool-window styles to the existing extended style. A tool
            // window is kept off the taskbar.
            user32.SetWindowLong(hWnd, gwlExstyle, extendedStyle | wsExTransparent | wsExToolwindow);
        }
    }
}
