using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.JustType
{
	// Responsible for notifying which visualization should be visible, based on fixation position and internal state.
	internal class JustTypeGazeController
	{
		private readonly IUserSettings _userSettings;
		private readonly IFixationProvider _fixationProvider;
		private readonly IGazeManager _gazeManager;
		private readonly IThrottledInvoker _gazeAwayTimeoutInvoker;
		private readonly IEyeTrackingScreenProvider _trackingScreenProvider;

		private readonly Dictionary<String, DwellInvoker> _dwellInvokers = new Dictionary<String, DwellInvoker>();
		private readonly Object _controllerLock = new Object();

		private JustTypeGazeAwareBehavior _gazedBehavior;
		private IDisposable _fixationStream;

		public JustTypeGazeController(IUserSettings userSettings, IFixationProvider fixationProvider, IGazeManager gazeManager, IThrottledInvoker gazeAwayTimeoutInvoker, IEyeTrackingScreenProvider trackingScreenProvider)
		{
			_userSettings = userSettings;
			_fixationProvider = fixationProvider;
			_gazeManager = gazeManager;
			_gazeAwayTimeoutInvoker = gazeAwayTimeoutInvoker;
			_trackingScreenProvider = trackingScreenProvider;
		}

		public event EventHandler GazedBehaviorChanged;

		public JustTypeGazeAwareBehavior GazedBehavior
		{
			get
			{
				return _gazedBehavior;
			}
			set
			{
				lock (_controllerLock)
				{
					if (_gazedBehavior == value)
					{
						return;
					}
					_gazedBehavior = value;

					// Clearing the gazed behavior always ends the fixation subscription and the
					// gaze-away timer.
					if (_gazedBehavior == null)
					{
						StopFixationControl();
					}

					// Raised inside the lock, so handlers run while it is held.
					GazedBehaviorChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public void Reset()
		{
			lock (_controllerLock)
			{
				GazedBehavior = null;
				_dwellInvokers.Clear();
			}
		}

		public void AttachToBehavior(JustTypeGazeAwareBehavior gazeAwareBehavior)
		{
			// Only gaze-enter is forwarded here. Leaving is detected through fixations and the
			// gaze-away timeout instead.
			gazeAwareBehavior.HasGazeChanged += (sender, args) =>
			{
				if (args.HasGaze)
				{
					UpdateDwellInvokerState((JustTypeGazeAwareBehavior)sender, args.HasGaze);
				}
			};
		}

		private void UpdateDwellInvokerState(JustTypeGazeAwareBehavior behavior, Boolean hasGaze)
		{
			lock (_controllerLock)
			{
				// Expired invokers are dropped first so a stale one is not reused. A new invoker
				// is then created with the current settings.
				_dwellInvokers
					.Where(t => t.Value.IsExpired)
					.Select(t => t.Key)
					.ToList()
					.ForEach(t => _dwellInvokers.Remove(t));

				if (!_dwellInvokers.ContainsKey(behavior.Interactor.Id))
				{
					_dwellInvokers.Add(
						behavior.Interactor.Id,
						new DwellInvoker(
							() => OnDwellInvoked(behavior),
							() => OnUndwellInvoked(behavior),
							TimeSpan.FromMilliseconds(_userSettings.JustType.FocusTimeMs),
							TimeSpan.FromMilliseconds(_userSettings.JustType.LostFocusTimeMs)
								));
				}

				_dwellInvokers[behavior.Interactor.Id].Trigger(hasGaze);
			}
		}

		private void OnDwellInvoked(JustTypeGazeAwareBehavior behavior)
		{
			lock (_controllerLock)
			{
				GazedBehavior = behavior;
				// The fixation stream starts only once some behavior has become the gazed one.
				StartFixationControl();
			}
		}

		private void OnUndwellInvoked(JustTypeGazeAwareBehavior behavior)
		{
			lock (_controllerLock)
			{
				// A late undwell from a different interactor must not clear the current target.
				if (GazedBehavior == behavior)
				{
					GazedBehavior = null;
				}
			}
		}

		// Just-type makes sense only with fixations and it uses them also as a parameter to decide,
		// whether it should be shown or not. In case we were boring gaze somewhere not related to the
		// current bounds, this is the factor that decides when the view should be hidden.
		private void StartFixationControl()
		{
			lock (_controllerLock)
			{
				if (_fixationStream != null)
				{
					return;
				}
				_fixationStream = _fixationProvider.SubscribeToSlowFixations(OnSlowFixation);
			}
		}

		// Stop fixation controller, when dwell was unresolved longer. Just-type has actually no
		// reason to continue fixation subscription when nothing is visualized.
		private void StopFixationControl()
		{
			lock (_controllerLock)
			{
				_fixationStream?.Dispose();
				_fixationStream = null;
				_gazeAwayTimeoutInvoker.Reset();
			}
		}

		private void OnSlowFixation(StreamData<FixationData> streamData)
		{
			lock (_controllerLock)
			{
				if (GazedBehavior == null)
				{
					return;
				}

				// A fixation end counts as gaze still present, so it does not start hiding.
				if (streamData.Data.EventType == FixationDataEventType.End)
				{
					UpdateDwellInvokerState(GazedBehavior, true);
					return;
				}

				// Each non-end fixation restarts the gaze-away timer, because Delay triggering
				// pushes the deadline back.
				StartGazeAwayTimeoutInvoker();

				// Extra prevention from other visualizations only.
				// Do not take into account, when on another device, so that the fixation
				// cannot be applied and existing visualization is automatically hidden.
				// (Just type is visualized on one display only.)
				if (streamData.Data.Y > _trackingScreenProvider.TrackedScreen().DeviceBounds.Bottom)
				{
					return;
				}

				// Fixations within this many pixels around the field still count as looking at it.
				// For example, 100×20 bounds with 10 px become 120×40.
				Int32 sizeIncrease = _userSettings.JustType.SafeZoneInteractorInflateSizePx;

				Rectangle inflated = GazedBehavior.Interactor.GetBounds();
				inflated.Inflate(sizeIncrease, sizeIncrease);

				if (inflated.Contains(new Vector2(streamData.Data.X, streamData.Data.Y)))
				{
					UpdateDwellInvokerState(GazedBehavior, true);
					return;
				}

				UpdateDwellInvokerState(GazedBehavior, false);
			}
		}

		// Fixation start is not received, when user is watching the visualization only. Use another dwell-like
		// invoker, which is reset, when fixation start or continuation is received.
		private void StartGazeAwayTimeoutInvoker()
		{
			_gazeAwayTimeoutInvoker.Trigger(OnGazeAwayTimeout, _userSettings.JustType.GazeAwayTimeoutMs, TriggerMethod.Delay);
		}

		private void OnGazeAwayTimeout()
		{
			// Gaze below the tracked screen rearms the timer instead of hiding the hint.
			if (_gazeManager
					.LastLightlyFiltered
					.ToScreenSpace(_trackingScreenProvider.TrackedScreen().DeviceBounds)
					.Y > _trackingScreenProvider.TrackedScreen().DeviceBounds.Bottom)
			{
				StartGazeAwayTimeoutInvoker();
				return;
			}

			// GazedBehavior may have become null before the timer fires, so it is read under the
			// lock and nothing is done when it is null.
			lock (_controllerLock)
			{
				JustTypeGazeAwareBehavior behavior = GazedBehavior;
				if (behavior == null)
				{
					return;
				}
				UpdateDwellInvokerState(behavior, false);
			}
		}
	}
}
