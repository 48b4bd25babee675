/*
 * Mirrors the state of the current eye-tracking host and the user configuration into a state
 * manager, under paths rooted at "eyeTracking". Host events push device and configuration status
 * straight away. Configuration changes, display-settings changes and host switches run
 * UpdateConfiguration, which re-reads the cached values and publishes only those that differ from
 * the cache. GetState answers pull requests mostly from that cache, but reads both statuses, the
 * calibration data and the black-bars flag live. Screen bounds changes are also raised as
 * TrackedScreenBoundsChanged for IEyeTrackingScreenBoundsProvider consumers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Events;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Experience.Logging.Abstractions;
using EyeTrackingConfigurationStatus = Tobii.Interaction.Framework.EyeTrackingConfigurationStatus;
using EyeTrackingDeviceStatus = Tobii.Interaction.Framework.EyeTrackingDeviceStatus;

namespace Tobii.EyeX.Server.Common
{
	/// <summary>
	/// Keeps one host subscribed at a time. Every value it publishes is first cached in a field, so
	/// GetState and the push updates report the same data.
	/// </summary>
	public class EyeTrackingConfigurationProvider : IStateProvider, IEyeTrackingScreenBoundsProvider
	{
		/// <summary>
		/// Root path. A request for it returns one nested bag holding most of the child values
		/// below it.
		/// </summary>
		private static readonly PropertyPath EyeTrackingPath = new PropertyPath("eyeTracking");
		private static readonly PropertyPath StatePath = new PropertyPath("eyeTracking.state");

		private static readonly PropertyPath ScreenBoundsPath = new PropertyPath("eyeTracking.screenBounds");
		private static readonly PropertyPath DisplaySizePath = new PropertyPath("eyeTracking.displaySize");
		private static readonly PropertyPath ProfileNamePath = new PropertyPath("eyeTracking.profileName");
		private static readonly PropertyPath ProfilesPath = new PropertyPath("eyeTracking.profiles");

		/// <summary>
		/// The current-profile paths repeat the profile name and also carry the tracked eyes and
		/// calibration data. A name change is therefore published under both ProfileNamePath and
		/// CurrentProfileNamePath.
		/// </summary>
		private static readonly PropertyPath CurrentProfilePath = new PropertyPath("eyeTracking.currentprofile");
		private static readonly PropertyPath CurrentProfileNamePath = new PropertyPath("eyeTracking.currentprofile.name");
		private static readonly PropertyPath CurrentProfileTrackedEyesPath = new PropertyPath("eyeTracking.currentprofile.trackedeyes");
		private static readonly PropertyPath CurrentProfileCalibrationData = new PropertyPath("eyeTracking.currentprofile.calibration.data");
		private static readonly PropertyPath CalibrationDataPath = new PropertyPath("eyeTracking.profiles.calibration.data");
		private static readonly PropertyPath ConfigurationStatePath = new PropertyPath("eyeTracking.configurationStatus");

		/// <summary>
		/// The active flag is cached and pushed on change. The black-bars flag is never cached and
		/// is read from the configuration provider on each request.
		/// </summary>
		private static readonly PropertyPath NonNativeAspectRatioAdaptionActiveStatePath = new PropertyPath("eyeTracking.nonnativeaspectratioadaption.active");
		private static readonly PropertyPath NonNativeAspectRatioAdaptionBlackBarsActiveStatePath = new PropertyPath("eyeTracking.nonnativeaspectratioadaption.useblackbars");

		private readonly IStateManager _stateManager;
		private readonly IConfigurationProvider _configurationProvider;
		private readonly IMonitorInfoProvider _monitorInfoProvider;

		/// <summary>
		/// Replaced only inside the HostChanged handler, under _hostlock. The three host event
		/// handlers stay attached to whichever host this field holds.
		/// </summary>
		private IEyeTrackingHost _eyeTrackingHost;
		/// <summary>
		/// Holds a single entry, the root path, although GetState also answers each child path
		/// listed above.
		/// </summary>
		private readonly ConcurrentBag<PropertyPath> _providesPaths = new ConcurrentBag<PropertyPath>
		{
			new PropertyPath("eyeTracking"),
		};

		public EyeTrackingConfigurationProvider(IEyeTrackingHostManager eyeTrackingHostManager, IStateManager stateManager, IStateComponentManager stateComponentManager, IConfigurationProvider configurationProvider, IMonitorInfoProvider monitorInfoProvider)
		{
			_stateManager = stateManager;
			_configurationProvider = configurationProvider;
			_monitorInfoProvider = monitorInfoProvider;

			// Detaches from the old host before attaching to the new one, so the old host's events
			// can no longer overwrite state. It then pushes the new host's current statuses and
			// reruns the full update, so state matches the new host without waiting for its next
			// event.
			eyeTrackingHostManager.HostChanged += (sender, args) =>
			{
				lock (_hostlock)
				{
					_eyeTrackingHost.ConfigurationStatusChanged -= EyeTrackingHostOnConfigurationStatusChanged;
					_eyeTrackingHost.StateChanged -= EyeTrackingHost_OnStateChanged;
					_eyeTrackingHost.TrackingSpaceChanged -= EyeTrackingHostOnTrackingSpaceChanged;
					// The sender is cast to IEyeTrackingHostManager to read the newly active host.
					_eyeTrackingHost = ((IEyeTrackingHostManager)sender).CurrentActiveHost;
					_eyeTrackingHost.StateChanged += EyeTrackingHost_OnStateChanged;
					_eyeTrackingHost.ConfigurationStatusChanged += EyeTrackingHostOnConfigurationStatusChanged;
					_eyeTrackingHost.TrackingSpaceChanged += EyeTrackingHostOnTrackingSpaceChanged;
					_stateManager.SetState(StateBag.CreateForValue(ConfigurationStatePath, ToEyeTrackingConfigurationStatus(_eyeTrackingHost.ConfigurationStatus)));
					_stateManager.SetState(StateBag.CreateForValue(StatePath, ToEyeTrackingStatus(_eyeTrackingHost.State)));
					UpdateConfiguration();
				}
			};

			// Initial subscription to the host that is active at construction.
			lock (_hostlock)
			{
				_eyeTrackingHost = eyeTrackingHostManager.CurrentActiveHost;

				_eyeTrackingHost.StateChanged += EyeTrackingHost_OnStateChanged;
				_eyeTrackingHost.ConfigurationStatusChanged += EyeTrackingHostOnConfigurationStatusChanged;
				_eyeTrackingHost.TrackingSpaceChanged += EyeTrackingHostOnTrackingSpaceChanged;
			}

			// Configuration and display-settings changes both rerun the whole update. Each step
			// then publishes only the values that actually changed.
			_configurationProvider.ConfigurationChanged += (sender, args) => { UpdateConfiguration(); };
			_monitorInfoProvider.DisplaySettingsChanged += (sender, args) => { UpdateConfiguration(); };

			this.LogInfo("Update configuration first time");

			// Fills the caches for the first time. Until this runs, GetState would return the
			// empty defaults set in the field initializers.
			UpdateConfiguration();
		}

		/// <summary>
		/// A tracking-space change can only affect geometry, so profiles and tracked eyes are not
		/// re-read.
		/// </summary>
		private void EyeTrackingHostOnTrackingSpaceChanged()
		{
			UpdateScreenBoundsAndDisplaySize();
			UpdateNonNativeAspectRatioActive();
		}

		/// <summary>
		/// Publishes the mapped status on every event, without comparing it to a cached value.
		/// </summary>
		private void EyeTrackingHostOnConfigurationStatusChanged(object sender, GenericEventArgs<ConfigurationStatus> evtArgs)
		{
			_stateManager.SetState(StateBag.CreateForValue(ConfigurationStatePath, ToEyeTrackingConfigurationStatus(evtArgs.Value)));
		}

		private void EyeTrackingHost_OnStateChanged(object sender, EyeTrackingHostStateChangedEventArgs args)
		{
			_stateManager.SetState(StateBag.CreateForValue(StatePath, ToEyeTrackingStatus(args.State)));
		}

		/// <summary>
		/// Matches requests by exact string comparison of the path. An unknown path yields a
		/// completed task whose result is null, not an exception. Keys inside the root bag are the
		/// Leaf() of each child path. The root bag leaves out calibration data and both
		/// aspect-ratio flags.
		/// </summary>
		public Task<IStateBag> GetState(PropertyPath pathToState)
		{
			if (pathToState.Path == EyeTrackingPath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(EyeTrackingPath, new PropertyBagBuilder()
					.Add(new PropertyPath("eyeTracking.state").Leaf().Path,
						ToEyeTrackingStatus(_eyeTrackingHost.State))
					.Add(new PropertyPath("eyeTracking.screenBounds").Leaf().Path, ScreenBounds)
					.Add(new PropertyPath("eyeTracking.displaySize").Leaf().Path, _displaySize)
					.Add(new PropertyPath(ProfileNamePath.Path).Leaf().Path, _profileName)
					.Add(new PropertyPath("eyeTracking.profiles").Leaf().Path, _profiles)
					.Add(new PropertyPath("eyeTracking.currentprofile").Leaf().Path,
						new PropertyBagBuilder()
							.Add(new PropertyPath("eyeTracking.currentprofile.name").Leaf().Path, _profileName)
							.Add(new PropertyPath("eyeTracking.currentprofile.trackedeyes").Leaf().Path, _trackedEyes.ToFrameworkTrackedEyes())
							.Build())
					.Add(new PropertyPath("eyeTracking.configurationStatus").Leaf().Path,
						ToEyeTrackingConfigurationStatus(_eyeTrackingHost.ConfigurationStatus)).Build()));
			}

			// Both statuses are read from the host on each request rather than from a cache.
			if (pathToState.Path == StatePath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(StatePath, ToEyeTrackingStatus(_eyeTrackingHost.State)));
			}

			if (pathToState.Path == ScreenBoundsPath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(ScreenBoundsPath, ScreenBounds));
			}

			if (pathToState.Path == DisplaySizePath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(DisplaySizePath, _displaySize));
			}

			if (pathToState.Path == ProfileNamePath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(ProfileNamePath, _profileName));
			}

			if (pathToState.Path == ConfigurationStatePath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(ConfigurationStatePath,
					ToEyeTrackingConfigurationStatus(_eyeTrackingHost.ConfigurationStatus)));
			}

			if (pathToState.Path == CurrentProfilePath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(CurrentProfilePath,
					new PropertyBagBuilder()
						.Add(new PropertyPath("eyeTracking.currentprofile.name").Leaf().Path, _profileName)
						.Add(new PropertyPath("eyeTracking.currentprofile.trackedeyes").Leaf().Path, _trackedEyes.ToFrameworkTrackedEyes())
						.Build()));
			}

			if (pathToState.Path == CurrentProfileNamePath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(CurrentProfileNamePath, _profileName));
			}

			if (pathToState.Path == CurrentProfileTrackedEyesPath.Path)
			{
				return Task.FromResult<IStateBag>(
					StateBag.CreateForValue(CurrentProfileTrackedEyesPath, _trackedEyes.ToFrameworkTrackedEyes()));
			}

			// Calibration data is fetched from the configuration provider on every request. The
			// fetch uses the host's Uri and the profile reported at that moment, which is not
			// necessarily the cached _profileName.
			if (pathToState.Path == CurrentProfileCalibrationData.Path)
			{
				var url = _eyeTrackingHost.Uri;
				var profile = _configurationProvider.GetCurrentUserProfile();
				var calibrationData = _configurationProvider.GetCalibration(url, profile).Data;
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(CurrentProfileCalibrationData, calibrationData));
			}

			if (pathToState.Path == ProfilesPath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(ProfilesPath, _profiles));
			}

			if (pathToState.Path == NonNativeAspectRatioAdaptionActiveStatePath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(NonNativeAspectRatioAdaptionActiveStatePath, _nonNativeAspectRatioActive));
			}

			if (pathToState.Path == NonNativeAspectRatioAdaptionBlackBarsActiveStatePath.Path)
			{
				return Task.FromResult<IStateBag>(StateBag.CreateForValue(NonNativeAspectRatioAdaptionBlackBarsActiveStatePath, _configurationProvider.GetBlackBarsActive()));
			}

			return Task.FromResult<IStateBag>(null);
		}

		public IEnumerable<PropertyPath> ProvidesPaths
		{
			get { return _providesPaths; }
		}

		/// <summary>
		/// Idle and Initializing collapse to Initializing; waiting for the device or the
		/// connection, and a strobe or firmware upgrade, make the device unavailable. Any host
		/// state not listed maps to UnknownError.
		/// </summary>
		private static EyeTrackingDeviceStatus ToEyeTrackingStatus(Tobii.EyeX.EyeTracking.EyeTrackingHostState state)
		{
			switch (state)
			{
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.Idle:
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.Initializing:
					return EyeTrackingDeviceStatus.Initializing;
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.Tracking:
					return EyeTrackingDeviceStatus.Tracking;
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.WaitingForValidConfiguration:
					return EyeTrackingDeviceStatus.InvalidConfiguration;
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.WaitingForDevice:
					return EyeTrackingDeviceStatus.DeviceNotConnected;
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.WaitingForEyeTrackingToBecomeEnabled:
					return EyeTrackingDeviceStatus.TrackingPaused;
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.Configuring:
					return EyeTrackingDeviceStatus.Configuring;
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.ConnectionError:
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.WaitingForConnection:
					return EyeTrackingDeviceStatus.ConnectionError;
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.Strobe:
				case Tobii.EyeX.EyeTracking.EyeTrackingHostState.FirmwareUpgrade:
					return EyeTrackingDeviceStatus.TrackingUnavailable;
				default:
					return EyeTrackingDeviceStatus.UnknownError;
			}
		}

		/// <summary>
		/// An incomplete monitor setup counts as an invalid one, and a missing calibration or user
		/// profile as an invalid calibration. Any other status maps to UnknownError.
		/// </summary>
		private static EyeTrackingConfigurationStatus ToEyeTrackingConfigurationStatus(ConfigurationStatus status)
		{
			switch (status)
			{
				case ConfigurationStatus.ConfigurationValid:
					return EyeTrackingConfigurationStatus.Valid;
				case ConfigurationStatus.InvalidMonitorConfiguration:
				case ConfigurationStatus.IncompleteMonitorConfiguration:
					return EyeTrackingConfigurationStatus.InvalidMonitorConfiguration;
				case ConfigurationStatus.NoCalibration:
				case ConfigurationStatus.IncompleteUserProfile:
					return EyeTrackingConfigurationStatus.InvalidCalibration;
				case ConfigurationStatus.TrackedMonitorNotAvailableForBuiltInTracker:
					return EyeTrackingConfigurationStatus.TrackedMonitorNotAvailableForBuiltInTracker;
				default:
					return EyeTrackingConfigurationStatus.UnknownError;
			}
		}

		/// <summary>
		/// Order matters. UpdateProfileName must run before UpdateTrackedEyes, because tracked eyes
		/// are looked up by _profileName. If the order were reversed, a profile switch would
		/// publish the previous profile's tracked eyes. Each step catches its own
		/// TobiiConfigurationException, so one failure does not stop the later steps.
		/// </summary>
		private void UpdateConfiguration()
		{
			UpdateScreenBoundsAndDisplaySize();
			UpdateProfiles();
			UpdateProfileName();
			UpdateTrackedEyes();
			UpdateNonNativeAspectRatioActive();
		}

		/// <summary>
		/// Publishes only when the flag flips. The cache starts at false, so a monitor with its
		/// native aspect ratio publishes nothing on the first run. On an exception the previous
		/// value is kept and the failure is logged.
		/// </summary>
		private void UpdateNonNativeAspectRatioActive()
		{
			try
			{
				var nonNativeAspectRatioActive =
					!_monitorInfoProvider.TrackedMonitorHasNativeAspectRatio();
				if (_nonNativeAspectRatioActive == nonNativeAspectRatioActive)
				{
					return;
				}

				_nonNativeAspectRatioActive = nonNativeAspectRatioActive;
				_stateManager.SetState(StateBag.CreateForValue(
					NonNativeAspectRatioAdaptionActiveStatePath, _nonNativeAspectRatioActive));
			}
			catch (TobiiConfigurationException e)
			{
				this.LogInfo("Failed to check if monitor use native aspect ratio", e);
			}
		}

		/// <summary>
		/// Both reads are attempted before either value is applied. Logging happens even when a Try
		/// call fails, in which case the logged numbers are whatever the out parameter holds. A
		/// value is applied only when its read succeeded and it differs from the cache, so a failed
		/// read keeps the previous bounds or size.
		/// </summary>
		private void UpdateScreenBoundsAndDisplaySize()
		{
			try
			{
				Rectangle newScreenBounds;
				var hasScreenBounds = _eyeTrackingHost.TryGetScreenBounds(out newScreenBounds);
				Size newDisplaySize;
				var hasDisplaySize = _eyeTrackingHost.TryGetDisplaySize(out newDisplaySize);

				this.LogInfo($"Updating screen bounds to {{left={newScreenBounds.Left}, top={newScreenBounds.Top}, right={newScreenBounds.Right}, bottom={newScreenBounds.Bottom}}}");
				this.LogInfo($"Updating display size to {newDisplaySize.Width}x{newDisplaySize.Height} mm");

				// The property is set, then the state is pushed, then the event is raised.
				// Handlers reading ScreenBounds therefore already see the new value. For example,
				// bounds changing from Empty to X=0, Y=0, Width=1920, Height=1080 produce a Rect
				// with those same four numbers.
				if (hasScreenBounds && !newScreenBounds.Equals(ScreenBounds))
				{
					ScreenBounds = newScreenBounds;
					_stateManager.SetState(StateBag.CreateForValue(ScreenBoundsPath, ScreenBounds));
					OnTrackedScreenBoundsChanged(new ScreenBoundsChangedEventArgs(
						new System.Windows.Rect(ScreenBounds.X, ScreenBounds.Y, ScreenBounds.Width, ScreenBounds.Height)));
				}

				if (hasDisplaySize && !newDisplaySize.Equals(_displaySize))
				{
					_displaySize = newDisplaySize;
					_stateManager.SetState(StateBag.CreateForValue(DisplaySizePath, _displaySize));
				}
			}
			catch (TobiiConfigurationException e)
			{
				this.LogWarning("Failed to get screen bounds", e);
			}
		}

		public int Rank => 2000;

		/// <summary>
		/// A null profile becomes an empty string, which equals the initial cache, so no user
		/// profile means nothing is published.
		/// </summary>
		private void UpdateProfileName()
		{
			try
			{
				var newProfileName = _configurationProvider.GetCurrentUserProfile() ?? string.Empty;
				if (newProfileName == _profileName)
				{
					return;
				}

				this.LogInfo($"Update profile name to {newProfileName}");

				_profileName = newProfileName;
				_stateManager.SetState(StateBag.CreateForValue(ProfileNamePath, _profileName));
				_stateManager.SetState(StateBag.CreateForValue(CurrentProfileNamePath, _profileName));
			}
			catch (TobiiConfigurationException e)
			{
				this.LogWarning("Failed to update profile name", e);
			}
		}

		/// <summary>
		/// SequenceEqual compares element by element in order, so the same names in a different
		/// order count as a change and are republished. The returned sequence is stored as-is and
		/// later handed out by GetState.
		/// </summary>
		private void UpdateProfiles()
		{
			try
			{
				var profiles = _configurationProvider.GetUserProfiles();
				if (profiles.SequenceEqual(_profiles))
				{
					return;
				}

				_profiles = profiles;
				_stateManager.SetState(StateBag.CreateForValue(ProfilesPath, _profiles));
			}
			catch (TobiiConfigurationException e)
			{
				this.LogWarning("Failed to update list of profile names", e);
			}
		}

		/// <summary>
		/// A change is published only under CurrentProfileTrackedEyesPath. A consumer of the
		/// CurrentProfilePath bag sees it only on its next GetState call.
		/// </summary>
		private void UpdateTrackedEyes()
		{
			try
			{
				var trackedEyes = _configurationProvider.GetTrackedEye(_profileName);
				if (!trackedEyes.Equals(_trackedEyes))
				{
					_trackedEyes = trackedEyes;
					_stateManager.SetState(
						StateBag.CreateForValue(CurrentProfileTrackedEyesPath, _trackedEyes.ToFrameworkTrackedEyes()));
				}
			}
			catch (TobiiConfigurationException e)
			{
				this.LogWarning("Failed to update tracked eyes", e);
			}
		}

		/// <summary>
		/// Stays Rectangle.Empty until the host first reports bounds successfully.
		/// </summary>
		public Rectangle ScreenBounds { get; private set; } = Rectangle.Empty;
		private Size _displaySize = Size.Empty;
		private string _profileName = string.Empty;
		private IEnumerable<string> _profiles = new List<string>();
		private TrackedEyes _trackedEyes;
		private bool _nonNativeAspectRatioActive = false;

		/// <summary>
		/// Taken only around the initial subscription and the host swap. GetState and the Update
		/// methods read _eyeTrackingHost without it.
		/// </summary>
		private readonly object _hostlock = new object();

		public event EventHandler<ScreenBoundsChangedEventArgs> TrackedScreenBoundsChanged;

		/// <summary>
		/// Called only from UpdateScreenBoundsAndDisplaySize, after the new bounds have been stored
		/// and published.
		/// </summary>
		private void OnTrackedScreenBoundsChanged(ScreenBoundsChangedEventArgs e)
		{
			TrackedScreenBoundsChanged.Raise(this, e);
		}
	}
}
