/*
 * Maintains the screen plane for companion-integrated trackers with an angle sensor, rebuilding it
 * whenever the tracker-to-screen angle changes enough. Eligibility needs the sensor available and
 * a Companion integration type before deferring to the base checks. Activation subscribes to angle
 * changes, and each accepted angle becomes a display-area parallelogram from XConfig. That plane
 * is stored and published for the single active path. Deactivation drops the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using JetBrains.Annotations;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
	[UsedImplicitly]
	public class ScreenPlaneForMachineAndTrackerCombinationWithDynamicAngle : ScreenPlaneForMachineAndTrackerCombination
	{
		private const int _rank = 3000;

		private static readonly PropertyPath AngleAvailablePath = new PropertyPath("component.sensors.angle.available");
		private static readonly PropertyPath IntegrationTypeAvailablePath = new PropertyPath("component.tracker.lowlevel.integrationType");
		private static readonly PropertyPath AnglePath = new PropertyPath("component.sensors.angle.trackertoscreen");

		/// <summary>
		/// Holds the angle subscription; assigning a new value disposes the previous one, so
		/// activating again replaces it rather than stacking subscriptions.
		/// </summary>
		private readonly SerialDisposable _stateDisposable = new SerialDisposable();

		private double _previousSetAngle;
		/// <summary>
		/// Degrees; with a last angle of 100, a settled 102 is dropped while 103 rebuilds the
		/// plane.
		/// </summary>
		private const double MinAngleDelta = 3.0;

		public ScreenPlaneForMachineAndTrackerCombinationWithDynamicAngle(IStateComponentManager stateComponentManager, IStateManager stateManager)
			: base(stateComponentManager, stateManager, _rank)
		{
			AddNeededPath(AngleAvailablePath, false);
			AddNeededPath(IntegrationTypeAvailablePath, false);
			AddNeededPath(AnglePath, false);
		}

		public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
		{
			evaluationError = null;

			// A missing angle sensor makes the component ineligible without reporting an error.
			if (!_stateManager.GetStateValue<bool>(AngleAvailablePath))
			{
				return false;
			}

			// The integration type is read under the param-specific prefix, so param "p" reads
			// "{p}.component.tracker.lowlevel.integrationType".
			var integrationType = _stateComponentManager.GetStateValueOrDefault<EyeTrackerIntegrationType>($"{{{param}}}.component.tracker.lowlevel.integrationType");
			if (integrationType != EyeTrackerIntegrationType.Companion)
			{
				return false;
			}

			return base.EvaluateEligibility(param, out evaluationError);
		}

		public override bool Activate(string param)
		{
			// A failed base activation leaves no subscription behind.
			if (!base.Activate(param))
			{
				return false;
			}

			// The throttle lets the angle settle for 500 ms first; the delta filter then compares
			// the settled angle against the last angle actually used, so a settled angle within 3
			// degrees of it never triggers a recompute.
			_stateDisposable.Disposable = 
				_stateManager.CreateSimpleStateChangedObservable<double>(AnglePath)
				.Throttle(TimeSpan.FromMilliseconds(500))
				.Where(a => Math.Abs(a - _previousSetAngle) >= MinAngleDelta)				
				.Select(a => {
					// Recorded before building, so the next delta check compares against this
					// angle.
					_previousSetAngle = a;
					return CreateScreenPlaneFromAngle(a);
					}
				)
				.Do(PushScreenPlane)
				.Subscribe();
			return true;
		}

		public override bool DeActivate(string param)
		{
			if (!base.DeActivate(param))
			{
				return false;
			}

			// Setting null disposes the subscription, so no planes are pushed after deactivation.
			_stateDisposable.Disposable = null;
			return true;
		}

		private Parallelogram3 CreateScreenPlaneFromAngle(double angle)
		{
			var calculator = new Parallelogram3FromXConfigCalculator(XConfig.MonitorSize, angle, XConfig.InternalOffsetMm, XConfig.ExternalOffsetMm);
			return calculator.CalculateDisplayArea();
		}

		private void PushScreenPlane(Parallelogram3 screenPlane)
		{
			// Expects at most one active path; none yields the default pair, which the check below
			// skips, while more than one makes SingleOrDefault throw.
			var activePath = _isActiveForPaths.SingleOrDefault();
			if (!default(KeyValuePair<string, bool>).Equals(activePath))
			{
				PushScreenPlane(activePath.Key, screenPlane);
			}
		}

		private void PushScreenPlane(string param, Parallelogram3 screenPlane)
		{
			// Replaces any cached plane for param, then publishes the same plane through the
			// getter.
			_screenPlanes.AddOrUpdate(param, screenPlane, (_, __) => screenPlane);
			_screenPlaneGetter.SetValue(param, screenPlane);
		}

		protected override double GetAngleDegrees()
		{
			// Falls back to the configured angle until the sensor reports one. The angle of a plane
			// built here is the last angle used, so the delta filter compares against it.
			return _previousSetAngle = _stateComponentManager.GetStateValueOrFallback(AnglePath, XConfig.Angle);
		}
	}
}
