/*
 * Provides a screen plane for trackers whose configuration can be written. It looks up a stored
 * screen-plane configuration that matches the machine's manufacturer, model, model range, the
 * tracker's platform type and the current mounting cradle, then computes a display area from its
 * geometry. EvaluateForScreenPlane does this once per evaluation. Activate also subscribes each
 * tracker to mounting-cradle changes, and each new value recomputes and publishes the area into
 * the base class's _screenPlanes and _screenPlaneGetter. XConfiguration reads monitor size,
 * offsets and angle out of the configuration's ScreenPlane bag.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
	public class ScreenPlaneForMachineAndTrackerCombination : ScreenPlaneForTrackerBase
	{
		private const int _rank = 2100;

		/// <summary>
		/// Replaced on every display-area calculation and read by GetAngleDegrees straight
		/// afterwards. It therefore holds the geometry of the most recent calculation, from either
		/// an evaluation or a cradle update.
		/// </summary>
		protected XConfiguration XConfig = null;
		
		public ScreenPlaneForMachineAndTrackerCombination(
			IStateComponentManager stateComponentManager,
			IStateManager stateManager) : this(stateComponentManager, stateManager, _rank)
		{
		}

		/// <summary>
		/// One subscription per tracker parameter. Activate creates it and DeActivate removes and
		/// disposes it.
		/// </summary>
		private readonly ConcurrentDictionary<string, SerialDisposable> _mountingCradleUpdateSubscriptions = new ConcurrentDictionary<string, SerialDisposable>();

		/// <summary>
		/// Takes a rank so that derived providers can reuse the lookup with their own rank.
		/// </summary>
		protected ScreenPlaneForMachineAndTrackerCombination(
			IStateComponentManager stateComponentManager,
			IStateManager stateManager,
			int rank) : base(stateComponentManager, stateManager, rank)
		{
			AddNeededPath(("component.tracker.lowlevel.isXConfigWritable"));
			AddNeededPath(("component.tracker.lowlevel.integrationType"));
			AddNeededPath(("component.tracker.lowlevel.platformType"));
			AddNeededPath(("component.machineInfo.Machine"), false);
			AddNeededPath(("component.trackingSpace.allScreens"), false);
			AddNeededPath(SelectedMonitorProvider.TrackerPrimaryTrackingSpacePath);
		}

		protected override bool EvaluateForScreenPlane(string param, out ScreenInformationComponent suitableScreen, out Parallelogram3 screenPlaneParallelogram,
			out ScreenPlaneConfigurationError error)
		{
			suitableScreen = null;
			screenPlaneParallelogram = null;
			error = null;

			// A tracker without a writable configuration, or with no value stored, is declined
			// with no error.
			if (!_stateComponentManager.GetStateValueOrFallback($"{{{param}}}.component.tracker.lowlevel.isXConfigWritable", false))
			{
				return false;
			}

			// An absent cradle value becomes an empty string, which matches configurations whose
			// MountingCradle is "".
			var mountingCradle = _stateManager.GetStateValueOrFallback($"global.trackingSpaces.internalScreen.mountingCradle", string.Empty);
			var match = FindMatchingScreenPlaneForMachine(param, mountingCradle);

			if (match == null)
			{
				error = new ScreenPlaneConfigurationError(ConfigurationStatus.DisplayAreaReadFailedScreenPlaneInformationMissing);
				return false;
			}

			// Unless the matched configuration sets RequiresInternal to false, the internal screen
			// must also be the tracker's selected tracking space.
			bool requiresInternalScreen = match.ScreenDependent.GetValueOrFallback("RequiresInternal", true);
			// A missing screen list counts as empty, which leads to the missing-information error
			// below.
			var screens = (_stateComponentManager.GetStateValueOrDefault<object[]>("component.trackingSpace.allScreens") ?? new object[0]).Cast<ScreenInformationComponent>();
			suitableScreen = screens.SingleOrDefault(s => s.ScreenInformation.IsMachineInternal && s.ScreenInformation.IsPluggedIn);
			if (suitableScreen == null)
			{
				error = new ScreenPlaneConfigurationError(ConfigurationStatus.DisplayAreaReadFailedScreenPlaneInformationMissing);
				return false;
			}

			// An empty selection passes the check below, and only a different, non-empty selection
			// is rejected.
			var selectedTrackingSpace = GetSelectedTrackingSpace(param);

			// select no screen if tracker not works with internal screen
			if (requiresInternalScreen && !selectedTrackingSpace.IsNullOrEmpty() &&
			    !selectedTrackingSpace.Equals(suitableScreen?.ScreenInformation?.InstanceId.InstanceId))
			{
				error = new ScreenPlaneConfigurationError(ConfigurationStatus.DisplayAreaReadFailedScreenPlaneInformationMissing);
				return false;
			}

			// This sets XConfig as a side effect.
			screenPlaneParallelogram = CreateDisplayAreaFromScreenPlaneConfiguration(match);
			this.LogDebug($"Display area: {screenPlaneParallelogram} [{screenPlaneParallelogram.GetSize()}] calculated from screen plane: {match}", null);

			return true;
		}

		public override bool Activate(string param)
		{
			if (!base.Activate(param))
			{
				return false;
			}
			
			// Assigning to the tracker's SerialDisposable disposes its previous subscription, so
			// activating again never leaves two listeners. A cradle value with no match publishes
			// Parallelogram3.Empty instead of keeping the old area.
			_mountingCradleUpdateSubscriptions.GetOrAdd(param, _ => new SerialDisposable()).Disposable = _stateManager.CreateSimpleStateChangedObservable<string>(
				"global.trackingSpaces.internalScreen.mountingCradle")
				.Select(mountingCradle => FindMatchingScreenPlaneForMachine(param, mountingCradle))
				.Select(CreateDisplayAreaFromScreenPlaneConfiguration)
				.Do(displayArea => _screenPlanes.AddOrUpdate(param, displayArea, (_, __) => displayArea))
				.Do(displayArea => _screenPlaneGetter.SetValue(param, displayArea))
				.Subscribe();

			return true;
		}

		public override bool DeActivate(string param)
		{
			if (!base.DeActivate(param))
			{
				return false;
			}
			
			// Disposing the tracker's subscription stops its cradle updates.
			SerialDisposable subscription;
			// Removing the entry before disposing means a later Activate creates a fresh
			// SerialDisposable.
			if (_mountingCradleUpdateSubscriptions.TryRemove(param, out subscription))
			{
				subscription.Dispose();
			}

			return true;
		}

		private ScreenPlaneConfiguration FindMatchingScreenPlaneForMachine(string param, string mountingCradle)
		{
			// A cradle named "Default" is looked up as the empty cradle.
			if ("Default".Equals(mountingCradle))
			{
				mountingCradle = string.Empty;
			}

			var machine = _stateComponentManager.GetStateValue<IPropertyBag>("component.machineInfo.Machine");
			var manufacturer = machine.GetValueOrFallback("Manufacturer", string.Empty);
			var model = machine.GetValueOrFallback("Model", string.Empty);
			var modelRange = machine.GetValueOrFallback("ModelRange", string.Empty);
			var platformType = _stateComponentManager.GetStateValueOrFallback($"{{{param}}}.component.tracker.lowlevel.platformType", string.Empty);
			// Each machine or tracker field that is not empty adds an equality clause. The cradle
			// clause is always present. Every dot is then replaced by "__", including dots inside
			// the values. For example, manufacturer "M", platform "P" and cradle "Default" with no
			// model give machineDependent__Manufacturer == "M" && trackerDependent__PlatformType
			// == "P" && screenDependent__MountingCradle == "".
			var query = (
				(!string.IsNullOrEmpty(manufacturer) ? $"machineDependent.Manufacturer == \"{manufacturer}\" && " : string.Empty) +
				(!string.IsNullOrEmpty(model) ? $"machineDependent.Model == \"{model}\" && " : string.Empty) +
				(!string.IsNullOrEmpty(modelRange) ? $"machineDependent.ModelRange == \"{modelRange}\" && " : string.Empty) +
				(!string.IsNullOrEmpty(platformType) ? $"trackerDependent.PlatformType == \"{platformType}\" && " : string.Empty) +
				$"screenDependent.MountingCradle == \"{(string.IsNullOrEmpty(mountingCradle) ? string.Empty : mountingCradle)}\"")
					.Replace(".", "__");

			// The query is embedded in the state path, and a failed lookup yields null rather than
			// throwing.
			var screenPlaneConfig = _stateManager.GetStateValueOrFallback("configuration.screenPlanes.Q(" + query + ")", (ScreenPlaneConfiguration) null);
			if (screenPlaneConfig == null)
			{
				// No exact match: retry without the model range and with an empty platform type.
				query = (
					(!string.IsNullOrEmpty(manufacturer) ? $"machineDependent.Manufacturer == \"{manufacturer}\" && " : string.Empty) +
					(!string.IsNullOrEmpty(model) ? $"machineDependent.Model == \"{model}\" && " : string.Empty) +
					$"trackerDependent.PlatformType == \"\" && screenDependent.MountingCradle == \"" +
					(string.IsNullOrEmpty(mountingCradle) ? string.Empty : mountingCradle) + "\"")
						.Replace(".", "__");
				screenPlaneConfig =
					_stateManager.GetStateValueOrFallback("configuration.screenPlanes.Q(" + query + ")", (ScreenPlaneConfiguration) null);
			}

			return screenPlaneConfig;
		}

		private Parallelogram3 CreateDisplayAreaFromScreenPlaneConfiguration(ScreenPlaneConfiguration screenConfiguration)
		{
			// A missing match gives Parallelogram3.Empty, which the cradle subscription publishes
			// as it is.
			if (screenConfiguration == null)
				return Parallelogram3.Empty;
			// XConfig must be assigned before GetAngleDegrees runs, because the default
			// implementation reads the angle from it.
			XConfig = new XConfiguration(screenConfiguration.ScreenPlane);
			var angle = GetAngleDegrees();
			var calculator = new Parallelogram3FromXConfigCalculator(XConfig.MonitorSize, angle, XConfig.InternalOffsetMm, XConfig.ExternalOffsetMm);
			return calculator.CalculateDisplayArea();
		}

		/// <summary>
		/// Virtual so that derived providers can supply the angle in place of the configured one.
		/// </summary>
		protected virtual double GetAngleDegrees()
		{
			return XConfig.Angle;
		}

		private string GetSelectedTrackingSpace(string param)
		{
			return _stateComponentManager.GetStateValueOrFallback(SelectedMonitorProvider.TrackerPrimaryTrackingSpacePath.AddParameterRoot(param), string.Empty);
		}
	}

	public class XConfiguration
	{
		/// <summary>
		/// Used when the screen-plane bag has no AngleDegrees entry.
		/// </summary>
		private const double DefaultAngle = 20.0;
		
		public XConfiguration(IPropertyBag screenPlane)
		{
			// Reads the monitor size and internal offset without a fallback value. The bag should
			// therefore have the full layout that ParseFromPropertyBag checks for non-partial,
			// non-template planes.
			var physicalMonitorSizeMm = screenPlane.GetValueOrFallback("PhysicalMonitorSizeMm", (IPropertyBag) null);
			MonitorSize = new Size(physicalMonitorSizeMm.GetValueLean<double>("Width"), physicalMonitorSizeMm.GetValueLean<double>("Height"));

			var internalOffsetMmBag = screenPlane.GetValueOrFallback("InternalOffsetMm", (IPropertyBag) null);
			InternalOffsetMm = internalOffsetMmBag.ToVector3();

			var externalOffsetMmBag = screenPlane.GetValueOrFallback("ExternalOffsetMm", (IPropertyBag) null);
			ExternalOffsetMm = externalOffsetMmBag.ToVector3();

			Angle = screenPlane.GetValueOrFallback("AngleDegrees", DefaultAngle);
		}
		
		public Size MonitorSize { get; private set; }
		public Vector3 InternalOffsetMm { get; private set; }
		public Vector3 ExternalOffsetMm { get; private set; }
		public double Angle { get; private set; }
	}
}
