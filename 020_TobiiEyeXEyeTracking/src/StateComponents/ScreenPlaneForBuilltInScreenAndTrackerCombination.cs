/*
 * Provides a screen plane when the tracker is built into the machine. It takes the display area
 * the tracker reports and pairs it with the single internal, plugged-in screen. The base class
 * calls EvaluateForScreenPlane for each tracker parameter.
 */
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
	public class ScreenPlaneForBuilltInScreenAndTrackerCombination : ScreenPlaneForTrackerBase
	{
		/// <summary>
		/// Passed to the base class as this provider's rank.
		/// </summary>
		private const int _rank = 2000;

		public ScreenPlaneForBuilltInScreenAndTrackerCombination(
			IStateComponentManager stateComponentManager,
			IStateManager stateManager) : base(stateComponentManager, stateManager, _rank)
		{
			AddNeededPath(("component.tracker.lowlevel.integrationType"));
			AddNeededPath(("component.tracker.lowlevel.builtInDisplayArea"));
			AddNeededPath(("component.trackingSpace.allScreens"), false);
		}

		protected override bool EvaluateForScreenPlane(string param, out ScreenInformationComponent suitableScreen, out Parallelogram3 screenPlaneParallelogram, out ScreenPlaneConfigurationError error)
		{
			suitableScreen = null;
			screenPlaneParallelogram = null;
			error = null;

			// The literal braces wrap the parameter, so the parameter "t1" reads
			// "{t1}.component.tracker.lowlevel.integrationType".
			var integrationType = _stateComponentManager.GetStateValueOrDefault<EyeTrackerIntegrationType>($"{{{param}}}.component.tracker.lowlevel.integrationType");
			// External trackers and the IntegratedWithType5 type are declined with no error, so
			// they are left to other providers.
			if (!IntegrationTypeHelper.IsBuiltIn(integrationType) || integrationType == EyeTrackerIntegrationType.IntegratedWithType5)
			{
				return false;
			}

			var screens = _stateComponentManager.GetStateValueOrDefault<object[]>("component.trackingSpace.allScreens").Cast<ScreenInformationComponent>();
			// SingleOrDefault needs at most one internal, plugged-in screen. With none it returns
			// null, and with two or more it throws.
			suitableScreen = screens.SingleOrDefault(s => s.ScreenInformation.IsMachineInternal && s.ScreenInformation.IsPluggedIn);
			if (suitableScreen == null)
			{
				error = new ScreenPlaneConfigurationError(ConfigurationStatus.DisplayAreaReadFailedInvalidHardware);
				return false;
			}

			// The area comes straight from the tracker's builtInDisplayArea state, with no
			// calculation from configuration data.
			screenPlaneParallelogram = _stateComponentManager.GetStateValueOrDefault<Parallelogram3>($"{{{param}}}.component.tracker.lowlevel.builtInDisplayArea");
			return true;
		}
	}
}
