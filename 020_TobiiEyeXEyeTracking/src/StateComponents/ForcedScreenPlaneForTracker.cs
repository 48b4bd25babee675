using System.Collections.Concurrent;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    // Keeps track of screen plane information for trackers requiring a forced calibration.

    public class ForcedScreenPlaneForTracker : ScreenPlaneForTrackerBase
    {
        // Using this high rank guarantees that this component wins over lower level parents.
        private const int _rank = 10000;

        // This will contain the definition of a X display layout, if one is provided for this tracker.
        protected XConfiguration XConfig;
        /// <summary>
        /// Keyed by the tracker param. Each evaluation replaces the screen stored for a param,
        /// so Activate registers the screen from the latest evaluation.
        /// </summary>
        private readonly ConcurrentDictionary<string, ScreenInformationComponent> _fakeScreens = new ConcurrentDictionary<string, ScreenInformationComponent>();

        public ForcedScreenPlaneForTracker(IStateComponentManager stateComponentManager, IStateManager stateManager)
            : this(stateComponentManager, stateManager, _rank)
        { }

        public ForcedScreenPlaneForTracker(IStateComponentManager stateComponentManager, IStateManager stateManager, int rank) : base(stateComponentManager, stateManager, rank)
		{
            // A forced configuration is only allowed on this particular tracker when said tracker is writable.
	        AddNeededPath(new PropertyPath("component.tracker.lowlevel.isXConfigWritable"), true);
            // We need to know what URL points to a certain tracker in use.
	        AddNeededPath(new PropertyPath("component.tracker.lowlevel.url"), true);
		}

		/// <summary>
		/// Succeeds only when the tracker's X config is writable and a forced screen-plane
		/// configuration exists for its URL. Otherwise it returns false with all outputs null.
		/// </summary>
		protected override bool EvaluateForScreenPlane(string param, out ScreenInformationComponent suitableScreen, out Parallelogram3 screenPlaneParallelogram, out ScreenPlaneConfigurationError error)
		{
		    suitableScreen = null;
		    screenPlaneParallelogram = null;
		    error = null;

            if (!IsXConfigWritable(param))
		    {
		        return false;
		    }

		    var trackerUrl = _stateComponentManager.GetStateValue<string>(new PropertyPath("{" + param + "}.component.tracker.lowlevel.url"));

		    // The query matches a stored plane by tracker URL and forced flag. Every dot is then
		    // turned into "__", including any dots inside the URL value itself.
		    var screenPlaneQuery = $"trackerDependent.Url == \"{trackerUrl}\" && trackerDependent.IsForced == \"{true}\" && ";
            screenPlaneQuery = screenPlaneQuery.Replace(".", "__");

            var currentScreenPlaneConfiguration = _stateManager.GetStateValueOrFallback<ScreenPlaneConfiguration>(new PropertyPath($"configuration.screenPlanes.Q({screenPlaneQuery})"), 
                null);
		    if (currentScreenPlaneConfiguration == null)
		    {
		        return false;
		    }

		    // With no stored ScreenBounds the fake screen spans the unit rectangle (0,0,1,1), and
		    // its native resolution becomes 1 x 1.
		    var screenBoundsBag = currentScreenPlaneConfiguration.ScreenPlane.GetValueOrDefault<IPropertyBag>("ScreenBounds");
		    var screenBounds = screenBoundsBag != null 
		        ? screenBoundsBag.ToRectangle() 
		        : new Rectangle(0d, 0d, 1d, 1d);

            // We make up a fake screen for this logical setup.
		    var forcedSuitableScreen = new ScreenInformationComponent(
		        new ScreenInformation
		        {
		            IsScreen = false,
                    InstanceId = new PhysicalMonitorInstanceId("Fake" + (1000 + int.Parse(param)).ToString()),
		            IsPluggedIn = true,
		            ScreenBounds = screenBounds,
		            IsMachineInternal = false,
		            NativeResolution = new Size(screenBounds.Width, screenBounds.Height),
                    // Duplication is almost a physical characteristic of a real screen.
                    IsDuplicated = false,
		        }, 
                1000 + int.Parse(param),
                    _stateManager);

            _fakeScreens[param] = forcedSuitableScreen;

		    suitableScreen = forcedSuitableScreen;
		    // This also replaces XConfig, so GetAngleDegrees reads the configuration from the
		    // latest evaluation.
		    screenPlaneParallelogram = CreateDisplayAreaFromScreenPlaneBag(currentScreenPlaneConfiguration.ScreenPlane);

		    return true;
		}

	    public override bool Activate(string param)
	    {
	        // Without a prior successful evaluation there is no fake screen, and activation fails.
	        _fakeScreens.TryGetValue(param, out var forcedSuitableScreen);

            if (forcedSuitableScreen == null) 
                return false;

            bool isActiveForPath;
            // The fake screen is registered only when this param is not already active, so
            // repeated Activate calls do not register it twice.
            if (!_isActiveForPaths.TryGetValue(param, out isActiveForPath)
                || !isActiveForPath)
            {
                _stateComponentManager.RegisterProviderComponent(forcedSuitableScreen);
                this.LogInfo("Using forced screen plane.");
            }
            return base.Activate(param);
	    }

	    public override bool DeActivate(string param)
	    {
            return base.DeActivate(param);
        }

		private Parallelogram3 CreateDisplayAreaFromScreenPlaneBag(IPropertyBag screenPlaneBag)
		{
			XConfig = new XConfiguration(screenPlaneBag);
            
		    var forcedAngleDegrees = GetAngleDegrees();

			// The angle comes through the virtual GetAngleDegrees, so a subclass can override the
			// stored angle.
			var parallelogram3FromXConfigCalculator =
                new Parallelogram3FromXConfigCalculator(
                    XConfig.MonitorSize, forcedAngleDegrees, XConfig.InternalOffsetMm,
		        XConfig.ExternalOffsetMm);

			return parallelogram3FromXConfigCalculator.CalculateDisplayArea();
		}

	    protected virtual double GetAngleDegrees()
	    {
	        return XConfig.Angle;
        }

	    private bool IsXConfigWritable(string param)
	    {
	        return _stateComponentManager.GetStateValueOrFallback(new PropertyPath($"{{{param}}}.component.tracker.lowlevel.isXConfigWritable"), false);
	    }
	}
}
