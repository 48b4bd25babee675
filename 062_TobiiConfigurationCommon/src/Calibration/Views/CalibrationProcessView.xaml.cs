/*
 * Drives the on-screen calibration animation from events raised by a CalibrationProcessViewModel.
 * When the view becomes visible it takes the view model from DataContext, activates it and
 * subscribes its handlers. When the view is hidden it deactivates the view model and unsubscribes
 * them. Most handlers play a storyboard and then complete the TaskCompletionSource carried in the
 * event args, which tells the view model that the animation is done. Each calibration point
 * becomes a CalibrationTarget, a Grid of randomly scattered ellipse particles. These are kept in
 * _calibrationTargets, and the focus and calibrated handlers look them up by point index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.Configuration.Common.Extensions;
using Tobii.Configuration.Common.ResourceHandling;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.Common.Presentation.Controls;
using Tobii.EyeX.Branding.Controls;
using Tobii.Tech.NETCommon.Mathematics;
using IEnumerableExtensions = Tobii.Configuration.Common.Extensions.IEnumerableExtensions;

namespace Tobii.Configuration.Common.Calibration.Views
{
    public partial class CalibrationProcessView
    {
        /// <summary>
        /// Number of ellipses per calibration target. Particle 0 is always the full 18-pixel one,
        /// and the rest are smaller.
        /// </summary>
        private const int NumberOfParticles = 20;
        /// <summary>
        /// Supplies every random direction, size and start value used when particles are generated.
        /// </summary>
        private static readonly Random Rand = new Random();
        private CalibrationProcessViewModel _viewModel;
        /// <summary>
        /// Holds one entry per calibration point, in the order the points were delivered. Handlers
        /// index it with the point number from the view model, so that order must match the view
        /// model's numbering.
        /// </summary>
        private readonly List<CalibrationTarget> _calibrationTargets;
        /// <summary>
        /// Centre of RenderArea. Every new target is placed here and animated out to its point's
        /// position.
        /// </summary>
        private Vector2 _spawnPosition;
        /// <summary>
        /// Looked up once and then reused. The bad-calibration reset changes its last child's
        /// BeginTime, and that change carries into every later intro run.
        /// </summary>
        private Storyboard _instructionTextStoryboard;

        public CalibrationProcessView()
        {
            ResourceDictionaryResolver.ResolveStyles();
            InitializeComponent();
            _calibrationTargets = new List<CalibrationTarget>();
            // ActualWidth and ActualHeight are only meaningful after layout, so the spawn centre
            // is computed on Loaded rather than in the constructor.
            Loaded += (sender, e) => { _spawnPosition = new Vector2(RenderArea.ActualWidth / 2, RenderArea.ActualHeight / 2); };
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CalibrationViewAutomationPeer(this);
        }

        /// <summary>
        /// Returns a uniform value in [minimum, maximum). For example, (40, 70) with NextDouble 0.5
        /// gives 55.
        /// </summary>
        private static double GetRandomNumber(double minimum, double maximum)
        {
            return Rand.NextDouble() * (maximum - minimum) + minimum;
        }

        /// <summary>
        /// Taking the square root of the uniform radius spreads points evenly over the disc's area
        /// instead of bunching them at the centre. For example, NextDouble 0.25 gives radius 0.5.
        /// </summary>
        private static Vector2 RandomPointInUnitCircle()
        {
            double angle = 2 * Math.PI * Rand.NextDouble();
            double radius = Math.Sqrt(Rand.NextDouble());
            return new Vector2 { X = radius * Math.Cos(angle), Y = radius * Math.Sin(angle) };
        }

        private void OnVisisbleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If DataContext is null, the view model stored on an earlier call is used instead.
            var viewModel = (CalibrationProcessViewModel)DataContext;
            if (viewModel != null)
            _viewModel = viewModel;
            if ((bool)e.NewValue)
            {
                _viewModel.Activate();

                _viewModel.ConnectionCompleted += OnViewModelConnectionCompleted;
                _viewModel.CalibrationPointsSet += OnViewModelCalibrationPointsSet;
                _viewModel.CalibrationPointGainedFocus += OnViewModelCalibrationGainedFocus;
                _viewModel.CalibrationPointLostFocus += OnViewModelCalibrationPointLostFocus;
                _viewModel.CalibrationPointCalibrated += OnViewModelCalibrationPointCalibrated;
                _viewModel.ComputingCalibration += OnViewModelComputingCalibration;
                _viewModel.ComputingCalibrationCompleted += OnViewModelComputingCalibrationCompleted;
                _viewModel.AllCalibrationPointsFinished += OnViewModelAllCalibrationPointsFinished;
                _viewModel.FirstPointCalibrationCompleted += OnViewModelFirstPointCalibrationCompleted;
                _viewModel.ResetCalibration += OnViewModelResetCalibration;

                _viewModel.ShowCalibrationCompleted += OnViewModelShowCalibrationCompleted;
                SetupCalibrationView();
            }
            else
            {
                _viewModel.Deactivate();

                // Every handler added above is removed here. This stops a hidden view from
                // reacting, and repeated show/hide cycles do not attach handlers twice.
                _viewModel.ConnectionCompleted -= OnViewModelConnectionCompleted;
                _viewModel.CalibrationPointsSet -= OnViewModelCalibrationPointsSet;
                _viewModel.CalibrationPointGainedFocus -= OnViewModelCalibrationGainedFocus;
                _viewModel.CalibrationPointLostFocus -= OnViewModelCalibrationPointLostFocus;
                _viewModel.CalibrationPointCalibrated -= OnViewModelCalibrationPointCalibrated;
                _viewModel.ComputingCalibration -= OnViewModelComputingCalibration;
                _viewModel.ComputingCalibrationCompleted -= OnViewModelComputingCalibrationCompleted;
                _viewModel.AllCalibrationPointsFinished -= OnViewModelAllCalibrationPointsFinished;
                _viewModel.FirstPointCalibrationCompleted -= OnViewModelFirstPointCalibrationCompleted;
                _viewModel.ResetCalibration -= OnViewModelResetCalibration;

                _viewModel.ShowCalibrationCompleted -= OnViewModelShowCalibrationCompleted;
            }
        }

        private void SetupCalibrationView()
        {
            // Quick calibration hides the branded background and draws the centre point white.
            // Other calibration types keep the XAML values.
            if (_viewModel.CalibrationType == CalibrationType.QuickCalibration)
            {
                FullscreenBrandedPage.Opacity = 0;
                CenterCalibrationPoint.Fill = Brushes.White;
            }
        }

        private async void OnViewModelShowCalibrationCompleted(object sender, CompletionEventArgs<object> e)
        {
            var completedTextInAnimation = (Storyboard)FindResource("CalibrationCompletedTextAnimation");
            // The view model's pending completion is released only after the completed-text
            // storyboard has finished.
            await completedTextInAnimation.BeginAsync(CalibrationCompletedBlock, false);
            e.Source.SetResult(null);
        }

        private async void OnViewModelResetCalibration(object sender, CompletionEventArgs<ResetReason, bool> e)
        {
            switch (e.Value)
            {
                case ResetReason.Error:
                    // Passing null removes any running animation on the property, so the local
                    // values assigned just below actually take effect.
                    FullscreenBrandedPage.BeginAnimation(FullscreenPatternBackgroundPage.DottedBackgroundOpacityProperty, null);
                    FullscreenBrandedPage.BeginAnimation(MarginProperty, null);
                    FullscreenBrandedPage.DottedBackgroundOpacity = 1.0;
                    FullscreenBrandedPage.Margin = new Thickness(0);
                    RemoveAllEllipses();
                    StopSpinnerAnimation();
                    // The Error path resets immediately, clearing targets and the spinner, and
                    // reports false.
                    e.Source.SetResult(false);
                    break;

                case ResetReason.BadCalibration:
                    // The fade-out is awaited so the targets disappear visually before they are
                    // removed from the canvas.
                    var resetCanvasOut = (Storyboard)FindResource("ResetCanvas");
                    await resetCanvasOut.BeginAsync(RenderArea, false);
                    RenderArea.Children.Clear();
                    e.Source.SetResult(true);
                    // Clearing the Opacity animation lets the direct assignment of 1.0 make the
                    // canvas visible again for the next round.
                    RenderArea.BeginAnimation(OpacityProperty, null);
                    RenderArea.Opacity = 1.0;

                    Instruction.Text = Common.Localization.LanguageResources.NewCalibration_FullScreenMessage_BadCalibration;
                    // Changes the cached instruction storyboard. The next RunIntroAnimations then
                    // starts its last child at 3000 ms and the scale animation at 3000 − 1250 =
                    // 1750 ms.
                    _instructionTextStoryboard.Children.Last().BeginTime = TimeSpan.FromMilliseconds(3000);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(e.ToString());
            }
        }

        private void OnViewModelFirstPointCalibrationCompleted(object sender, CompletionEventArgs<object> eventArgs)
        {
            // Each particle of the first target plays the calibrated animation and is then removed
            // from its panel. The first particle to finish sets the result, and the flag stops
            // later ones from calling SetResult again, which would throw. Unlike the per-point
            // handler, this does not wait for all particles.
            var completedOnce = false;
            _calibrationTargets[0].GetAllParticles().ForEach(async i =>
            {
                i.CurrentStoryboard = CalibrationProcessStoryboardFactory.CreateParticleCalibratedAnimation(i);
                await i.StartAnimationAsync();
                (i.Particle.Parent as Panel)?.Children.Remove(i.Particle);
                if (!completedOnce)
                {
                    completedOnce = true;
                    eventArgs.Source.SetResult(null);
                }
            });
        }

        private void OnViewModelComputingCalibrationCompleted(object sender, EventArgs e)
        {
            StopSpinnerAnimation();
        }

        private void OnViewModelComputingCalibration(object sender, EventArgs e)
        {
            var spinnerIn = (Storyboard)FindResource("SpinnerFadeInAnimation");
            // Begun as controllable, so StopSpinnerAnimation can later stop it on the same
            // element.
            spinnerIn.Begin(LoadingSpinner, true);
        }

        private async void OnViewModelCalibrationPointCalibrated(object sender, CompletionEventArgs<int> args)
        {
            // With no targets, this returns and leaves args.Source uncompleted. Otherwise it waits
            // until every particle of the target at args.Value has finished animating.
            if (_calibrationTargets.Count == 0)
            {
                return;
            }

            await Task.WhenAll(_calibrationTargets[args.Value].GetAllParticles().Select(GenerateAnimationTask));

            args.Source.SetResult(null);
        }

        private async Task GenerateAnimationTask(ParticleTarget target)
        {
            target.CurrentStoryboard = CalibrationProcessStoryboardFactory.CreateParticleCalibratedAnimation(target);
            await target.StartAnimationAsync();
            (target.Particle.Parent as Panel)?.Children.Remove(target.Particle);
        }

        private void OnViewModelCalibrationPointLostFocus(object sender, int e)
        {
            if (_calibrationTargets.Count == 0)
            {
                return;
            }
            // Plays the focus-lost animation on every particle and signals no completion.
            // Replacing CurrentStoryboard also makes a pending focus-gained chain skip its
            // rotation.
            _calibrationTargets[e].GetAllParticles().ForEach(i =>
            {
                i.CurrentStoryboard = CalibrationProcessStoryboardFactory.CreateParticleFocusLostAnimation();
                i.StartAnimation();
            });
        }

        private void OnViewModelCalibrationGainedFocus(object sender, int e)
        {
            if (_calibrationTargets.Count == 0)
            {
                return;
            }
            _calibrationTargets[e].GetAllParticles().ForEach(async i =>
            {
                var start = CalibrationProcessStoryboardFactory.CreateParticleFocusGainedAnimation();
                i.CurrentStoryboard = start;
                await i.StartAnimationAsync();
                // Rotation starts only if CurrentStoryboard is still the focus-gained instance. If
                // focus was lost in the meantime, the storyboard has been replaced and rotation is
                // skipped.
                if (i.CurrentStoryboard != start)
                {
                    return;
                }
                i.CurrentStoryboard = CalibrationProcessStoryboardFactory.CreateParticleRotationAnimation();
                i.StartAnimation();
            });
        }

        private void OnViewModelCalibrationPointsSet(object sender, CompletionEventArgs<CalibrationPoints> calibrationPoints)
        {
            // Old targets are cleared before the new batch is built, so _calibrationTargets holds
            // only this batch and the indexes match its points.
            RemoveAllEllipses();

            var targetOpenTasks = new List<Task>();
            foreach (var calibPoint in calibrationPoints.Value.GetAllPoints())
            {
                // Point coordinates are fractions of the view size. For example, X 0.25 with
                // ActualWidth 1920 places the target at 480.
                var fixedPosition = new Vector2(calibPoint.X * ActualWidth, calibPoint.Y * ActualHeight);

                // The container starts fully transparent.
                var calibrationTarget = new CalibrationTarget(GenerateParticles(), new Grid { Opacity = 0 });

                var containerTransform = new TransformGroup();
                // The container starts scaled 2x with a zero translation.
                containerTransform.Children.Add(new ScaleTransform(2, 2));
                containerTransform.Children.Add(new TranslateTransform(0, 0));
                calibrationTarget.Container.RenderTransform = containerTransform;
                var animationDuration = TimeSpan.FromMilliseconds(1000);
                // A single point gets a slower 1500 ms transition instead of 1000 ms.
                if (calibrationPoints.Value.Count == 1)
                {
                    animationDuration = TimeSpan.FromMilliseconds(1500);
                }
                var ellipseAnimationInTask = CalibrationProcessStoryboardFactory.CreateTargetTransitionAnimation(
                    fixedPosition,
                    _spawnPosition,
                    animationDuration).BeginAsync(calibrationTarget.Container, false)
                    .ContinueWith(_ => calibrationTarget.AnimationFinished());

                targetOpenTasks.Add(ellipseAnimationInTask);

                _calibrationTargets.Add(calibrationTarget);

                RenderArea.Children.Add(calibrationTarget.Container);
                Canvas.SetTop(calibrationTarget.Container, _spawnPosition.Y);
                Canvas.SetLeft(calibrationTarget.Container, _spawnPosition.X);
            }

            // The completion check runs in a continuation after every transition task in this
            // batch has finished. That continuation is not tied to the UI thread.
            Task.WhenAll(targetOpenTasks).ContinueWith(_ => OnEllipseEnterAnimationFinished(calibrationPoints.Source));
        }

        private async void OnViewModelConnectionCompleted(object sender, CompletionEventArgs<object> e)
        {
            // The current view size is handed to the view model before any intro animation starts.
            _viewModel.ScreenBounds = new Vector2(ActualWidth, ActualHeight);

            if (_viewModel.ShowWelcomeMessage)
            {
                var welcomeTextAnimation = (Storyboard)FindResource("WelcomeTextAnimation");
                if (_viewModel.IsIntegrationTypeBuiltInBase)
                {
                    // For built-in integration, the welcome storyboard's second child starts at 5
                    // s and lasts 1 s. This changes the shared resource for every later use.
                    welcomeTextAnimation.Children[1].BeginTime = new TimeSpan(0, 0, 5);
                    welcomeTextAnimation.Children[1].Duration = new TimeSpan(0, 0, 1);
                }
                await welcomeTextAnimation.BeginAsync(WelcomeBlock, false);
            }

            // RunIntroAnimations completes e, so completion is signalled only after the optional
            // welcome text has finished.
            RunIntroAnimations(e);
        }

        private async void OnViewModelAllCalibrationPointsFinished(object sender, CompletionEventArgs<object> e)
        {
            StopSpinnerAnimation();
            // Quick calibration completes immediately, without fading the branded background back
            // in.
            if (_viewModel.CalibrationType == CalibrationType.QuickCalibration)
            {
                e.Source.SetResult(null);
                return;
            }
            var backgroundFadeIn = (Storyboard)FindResource("BackgroundAnimateIn");
            await backgroundFadeIn.BeginAsync(FullscreenBrandedPage, false);
            e.Source.SetResult(null);
        }

        private void StopSpinnerAnimation()
        {
            var spinner = (Storyboard)FindResource("SpinnerFadeInAnimation");
            // Stops the storyboard started by OnViewModelComputingCalibration. The spinner is also
            // collapsed, so it is hidden even if the storyboard was never begun.
            spinner.Stop(LoadingSpinner);
            LoadingSpinner.Visibility = Visibility.Collapsed;
        }

        private ParticleTarget[] GenerateParticles()
        {
            // Falls back to red if the accent resource is not a SolidColorBrush.
            var brush = FindResource("TobiiAccentBrush") as SolidColorBrush ?? Brushes.Red;
            if (_viewModel.CalibrationType == CalibrationType.QuickCalibration)
            {
                brush = Brushes.White;
            }
            var particles = new ParticleTarget[NumberOfParticles];

            for (var i = 0; i < NumberOfParticles; i++)
            {
                // Gives each particle a random offset inside a disc with a radius of 40 to 70 px.
                var direction = RandomPointInUnitCircle() * GetRandomNumber(40, 70);

                var radius = i == 0 ? 18 : GetRandomNumber(4, 18);

                var particle = new Ellipse
                {
                    Width = radius,
                    Height = radius,
                    Fill = brush,
                    Margin = new Thickness(-radius / 2, -radius / 2, 0, 0),
                    RenderTransformOrigin = new Point(0.5, 0.5)
                };

                // The transforms are applied in the order scale, then translate, then rotate.
                var transformGroup = new TransformGroup();
                transformGroup.Children.Add(new ScaleTransform(1, 1));
                transformGroup.Children.Add(new TranslateTransform(0, 0));
                transformGroup.Children.Add(new RotateTransform());
                particle.RenderTransform = transformGroup;

                // The last argument is a random integer from 0 to 399.
                particles[i] = new ParticleTarget(particle, direction, Rand.Next(400));
            }
            return particles;
        }

        /// <summary>
        /// Starts the background fade-out and the instruction text. The centre-point scale
        /// animation is scheduled 1250 ms before the instruction storyboard's last child begins,
        /// and completion is signalled once that begin time has elapsed.
        /// </summary>
        private void RunIntroAnimations(CompletionEventArgs<object> completionEventArgs)
        {
            var backgroundFadeOut = (Storyboard)FindResource("BackgroundAnimateOut");

            backgroundFadeOut.Begin(FullscreenBrandedPage);
            
            if (_instructionTextStoryboard == null)
            {
                _instructionTextStoryboard = (Storyboard)FindResource("InstructionTextAnimation");
            }

            _instructionTextStoryboard.Begin(InstructionBlock);

            var scaleAnimation = (Storyboard)FindResource("ScaleUpDownAnimation");
            scaleAnimation.BeginTime = TimeSpan.FromMilliseconds(
                _instructionTextStoryboard.Children.Last().BeginTime.Value.TotalMilliseconds - 1250);
            scaleAnimation.Begin(CenterCalibrationPoint, true);

            Task.Delay(scaleAnimation.BeginTime.Value).ContinueWith(_ => completionEventArgs.Source.SetResult(null));
        }

        private void OnEllipseEnterAnimationFinished(TaskCompletionSource<object> source)
        {
            // Completes the source only when every target in _calibrationTargets reports that its
            // transition has finished.
            if (_calibrationTargets.All(x => x.HasCompletedTransitionAnimation))
            {
                source.SetResult(null);
            }
        }

        private void RemoveAllEllipses()
        {
            foreach (var calibrationTarget in _calibrationTargets)
            {
                RenderArea.Children.Remove(calibrationTarget.Container);
            }
            _calibrationTargets.Clear();

            // After the tracked containers are removed, the canvas is cleared entirely. This also
            // drops any other children, such as detached leftovers.
            RenderArea.Children.Clear();
        }
    }

    /// <summary>
    /// Pairs a target's particle array with the panel that hosts them. The constructor adds every
    /// particle ellipse to that panel, and HasCompletedTransitionAnimation stays false until
    /// AnimationFinished is called. GetAllParticles returns the internal array itself, so callers
    /// share the same ParticleTarget instances.
    /// </summary>
    public class CalibrationTarget
    {
        private readonly ParticleTarget[] _particles;

        public CalibrationTarget(ParticleTarget[] particles, Panel container)
        {
            _particles = particles;
            Container = container;

            HasCompletedTransitionAnimation = false;

            _particles.ForEach(i => container.Children.Add(i.Particle));
        }

        public Panel Container { get; private set; }
        public bool HasCompletedTransitionAnimation { get; private set; }

        public ParticleTarget[] GetAllParticles()
        {
            return _particles;
        }

        public void AnimationFinished()
        {
            HasCompletedTransitionAnimation = true;
        }
    }
}
