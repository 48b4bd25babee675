/*
 * Decides whether a configuration application may be launched from the current eye-tracking host's
 * state and configuration status, launches it, and reports when it exits. The constructor
 * subscribes to the active host's state and status events and caches both values under _lock. A
 * host switch moves those subscriptions to the new host and carries the Configuring flag across. A
 * successful launch of a configuring application sets the host's Configuring flag, and the
 * launcher's exit event clears it before ApplicationExit is raised again to this class's own
 * subscribers.
 */
using System;
using System.Linq;
using System.Text;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Events;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Config;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.EyeTracking
{
	public class ConfigApplicationManager : IConfigApplicationManager, IDisposable
	{
		/// <summary>
		/// Guards the cached _state and _configurationStatus, which host event handlers update on
		/// whatever thread raises them.
		/// </summary>
		private readonly object _lock = new object();
	    /// <summary>
	    /// Guards which host _eyeTrackingHost refers to and the event subscriptions on it.
	    /// HostChanged takes it before _lock, so code holding both must keep that order.
	    /// </summary>
	    private readonly object _hostlock = new object();
		private IConfigApplicationLauncher _applicationLauncher;
		private IEyeTrackingHost _eyeTrackingHost;
		private EyeTrackingHostState _state;
		private ConfigurationStatus _configurationStatus;

		public ConfigApplicationManager(IEyeTrackingHostManager eyeTrackingHostManager, IConfigApplicationLauncher configApplicationLauncher)
		{
			_applicationLauncher = configApplicationLauncher;
			_applicationLauncher.ApplicationExit += ApplicationLauncherOnApplicationExit;

			eyeTrackingHostManager.HostChanged += (sender, args) =>
			{
			    lock (_hostlock)
			    {
			        // Captured from the old host so that a configuration application still running
			        // keeps the new host marked as configuring.
			        var configuring = _eyeTrackingHost.Configuring;

			        // Unregister from old host
			        _eyeTrackingHost.ConfigurationStatusChanged -= EyeTrackingHostOnConfigurationStatusChanged;
			        _eyeTrackingHost.StateChanged -= EyeTrackingHostOnStateChanged;
			        // Register with new host
			        _eyeTrackingHost = ((IEyeTrackingHostManager)sender).CurrentActiveHost;
                    _eyeTrackingHost.ConfigurationStatusChanged += EyeTrackingHostOnConfigurationStatusChanged;
                    _eyeTrackingHost.StateChanged += EyeTrackingHostOnStateChanged;
			        _eyeTrackingHost.Configuring = configuring;
			        // Get new state. The host raises its events under its own lock, so it is read
			        // before _lock is taken.
			        var state = _eyeTrackingHost.State;
			        var configurationStatus = _eyeTrackingHost.ConfigurationStatus;
			        lock (_lock)
			        {
			            _state = state;
			            _configurationStatus = configurationStatus;
			        }
			    }
			};

		    // Subscribing before reading each value means a change raised just after the
		    // subscription still lands in the cache.
		    lock (_hostlock)
		    {
		        _eyeTrackingHost = eyeTrackingHostManager.CurrentActiveHost;
		        _eyeTrackingHost.StateChanged += EyeTrackingHostOnStateChanged;
		        _state = _eyeTrackingHost.State;
		        _eyeTrackingHost.ConfigurationStatusChanged += EyeTrackingHostOnConfigurationStatusChanged;
		        _configurationStatus = _eyeTrackingHost.ConfigurationStatus;
		    }
		}

		public event EventHandler<ConfigApplicationExitEventArgs> ApplicationExit;

		public LaunchConfigApplicationResult TryLaunchApplication(ConfigApplicationId applicationId, string args = "")
		{
			this.LogInfo("Config application manager: Got a request to launch application " + applicationId);

			// Recorded before any check, so rejected and failed launches are counted too.
			StatisticRecorderWrapper.Record("usages.config.begin", applicationId);

			//check if initialized (can fail if jalmetro engine stopped executing)
			if (_state == EyeTrackingHostState.UnknownError)
			{
				return LaunchConfigApplicationResult.InvalidStatus;
			}

			switch (applicationId)
			{
				case ConfigApplicationId.Calibrate:
					if (!CanCalibrate())
					{
						return LaunchConfigApplicationResult.InvalidStatus;
					}

					return PrepareAndLaunchApplication(applicationId, args);

				case ConfigApplicationId.Recalibrate:
					if (!CanRecalibrate())
					{
						return LaunchConfigApplicationResult.InvalidStatus;
					}

					return PrepareAndLaunchApplication(applicationId, args);

				case ConfigApplicationId.CalibrateAndValidate:
					if (!CanCalibrate())
					{
						return LaunchConfigApplicationResult.InvalidStatus;
					}

					return PrepareAndLaunchApplication(applicationId, args);

				case ConfigApplicationId.SetupDisplay:
					if (!CanSetupDisplay())
					{
						return LaunchConfigApplicationResult.InvalidStatus;
					}

					return PrepareAndLaunchApplication(applicationId, args);

				case ConfigApplicationId.CalibrateAndValidateRemotely:
					if (!CanCalibrate())
					{
						return LaunchConfigApplicationResult.InvalidStatus;
					}

					return PrepareAndLaunchApplication(applicationId, args);

				case ConfigApplicationId.Resolve:
					if (!CanResolve())
					{
						return LaunchConfigApplicationResult.InvalidStatus;
					}

					return PrepareAndLaunchApplication(applicationId, args);

				// IntegrationTest and CheckConfig skip the status checks and get the host's URI
				// appended to their arguments.
				case ConfigApplicationId.IntegrationTest:
					return PrepareAndLaunchApplication(applicationId, AppendArguments(args, _eyeTrackingHost.Uri.OriginalString));

				case ConfigApplicationId.CheckConfig:
					return PrepareAndLaunchApplication(applicationId, AppendArguments(args, _eyeTrackingHost.Uri.OriginalString));

				case ConfigApplicationId.PlayAnimation:
					if (!CanCalibrate())
					{
						return LaunchConfigApplicationResult.InvalidStatus;
					}

					return PrepareAndLaunchApplication(applicationId, args);

				// Any id not listed here throws instead of returning a result.
				default:
					throw new NotSupportedException("Not supported application");
			}
		}

		/// <summary>
		/// Detaches from both the launcher and the current host before disposing the launcher, so
		/// no handler runs against a disposed launcher.
		/// </summary>
		public void Dispose()
		{
			_applicationLauncher.ApplicationExit -= ApplicationLauncherOnApplicationExit;
		    lock (_hostlock)
		    {
		        _eyeTrackingHost.ConfigurationStatusChanged -= EyeTrackingHostOnConfigurationStatusChanged;
		        _eyeTrackingHost.StateChanged -= EyeTrackingHostOnStateChanged;
		    }
			_applicationLauncher.Dispose();
			_applicationLauncher = null;
		}

		/// <summary>
		/// Returns true only in the Tracking, WaitingForEyeTrackingToBecomeEnabled or
		/// WaitingForValidConfiguration states. Each rejection also requires the host's Uri to be
		/// non-null, so with no host or no URI this returns true.
		/// </summary>
		private bool CanCalibrate()
		{
			lock (_lock)
			{
				if ((_state != EyeTrackingHostState.Tracking) &&
					(_state != EyeTrackingHostState.WaitingForEyeTrackingToBecomeEnabled) &&
					(_state != EyeTrackingHostState.WaitingForValidConfiguration) &&
					(_eyeTrackingHost?.Uri != null))
				{
					this.LogInfo($"Request ignored due to invalid status ({_state}).");
					return false;
				}

				// In WaitingForValidConfiguration, only InvalidSetup, ConfiguringMonitor or
				// CalibrationRequired pass. For example, WaitingForValidConfiguration with any
				// other status returns false.
				if ((_state == EyeTrackingHostState.WaitingForValidConfiguration) &&
					(_configurationStatus != ConfigurationStatus.InvalidSetup) &&
					(_configurationStatus != ConfigurationStatus.ConfiguringMonitor) &&
					(_configurationStatus != ConfigurationStatus.CalibrationRequired) &&
					(_eyeTrackingHost != null) && (_eyeTrackingHost?.Uri != null))
				{
					this.LogInfo($"Request ignored due to invalid Configuration Status ({_configurationStatus}).");
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Passes only in WaitingForValidConfiguration, or whenever the host or its Uri is null.
		/// </summary>
		private bool CanResolve()
		{
			lock (_lock)
			{
				if ((_state != EyeTrackingHostState.WaitingForValidConfiguration) &&
					(_eyeTrackingHost != null) && (_eyeTrackingHost?.Uri != null))
				{
					this.LogInfo($"Request ignored due to invalid status ({_state}).");
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Nesting CanCalibrate inside this lock works because Monitor locks are reentrant on the
		/// same thread.
		/// </summary>
		private bool CanRecalibrate()
		{
			lock (_lock)
			{
				if (!CanCalibrate())
				{
					return false;
				}

				// Unlike a first calibration, recalibration is refused while the status is
				// CalibrationRequired.
				if ((_configurationStatus == ConfigurationStatus.CalibrationRequired) &&
					(_eyeTrackingHost != null) && (_eyeTrackingHost?.Uri != null))
				{
					this.LogInfo($"Request ignored due to invalid configuration status ({_configurationStatus}).");
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Accepts the same states as CanCalibrate but applies no configuration-status check.
		/// </summary>
		private bool CanSetupDisplay()
		{
			lock (_lock)
			{
				if ((_state != EyeTrackingHostState.Tracking) &&
					(_state != EyeTrackingHostState.WaitingForEyeTrackingToBecomeEnabled) &&
					(_state != EyeTrackingHostState.WaitingForValidConfiguration) &&
					(_eyeTrackingHost != null) && (_eyeTrackingHost?.Uri != null))
				{
					this.LogInfo($"Run configuration flow request ignored ({_state}).");
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// The Configuring flag is set only after TryLaunch reports success, so a failed launch
		/// leaves the host unchanged.
		/// </summary>
		private LaunchConfigApplicationResult PrepareAndLaunchApplication(ConfigApplicationId applicationId, string args)
		{
			if (!_applicationLauncher.TryLaunch(applicationId, args))
			{
				return LaunchConfigApplicationResult.LaunchError;
			}

			if (IsConfiguringApplication(applicationId))
			{
				_eyeTrackingHost.Configuring = true;
			}

			return LaunchConfigApplicationResult.Ok;
		}

		/// <summary>
		/// Clearing Configuring here pairs with setting it in PrepareAndLaunchApplication, for the
		/// same set of application ids.
		/// </summary>
		private void ApplicationLauncherOnApplicationExit(object sender, ConfigApplicationExitEventArgs eventArgs)
		{
			this.LogInfo("Config application manager: Application " + eventArgs.ApplicationId +
				" exited with exit code " + eventArgs.ApplicationExitCode);

			StatisticRecorderWrapper.Record("usages.config.done", eventArgs.ApplicationId, eventArgs.ApplicationExitCode);

			if (IsConfiguringApplication(eventArgs.ApplicationId))
			{
				_eyeTrackingHost.Configuring = false;
			}

			// Passes on the launcher's own event args after the host flag has been updated.
			ApplicationExit.Raise(this, eventArgs);
		}

		/// <summary>
		/// Seven ids count as configuring. IntegrationTest and CheckConfig do not, so launching
		/// them never touches the host's Configuring flag.
		/// </summary>
		private static bool IsConfiguringApplication(ConfigApplicationId applicationId)
		{
			switch (applicationId)
			{
				case ConfigApplicationId.Calibrate:
				case ConfigApplicationId.CalibrateAndValidate:
				case ConfigApplicationId.CalibrateAndValidateRemotely:
				case ConfigApplicationId.Recalibrate:
				case ConfigApplicationId.PlayAnimation:
				case ConfigApplicationId.SetupDisplay:
				case ConfigApplicationId.Resolve:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Runs on the host's event thread. It only swaps the cached value under _lock and does no
		/// other work there.
		/// </summary>
		private void EyeTrackingHostOnStateChanged(object sender, EyeTrackingHostStateChangedEventArgs eyeTrackingHostStateChangedEventArgs)
		{
			lock (_lock)
			{
				_state = eyeTrackingHostStateChangedEventArgs.State;
			}
		}

		private void EyeTrackingHostOnConfigurationStatusChanged(object sender, GenericEventArgs<ConfigurationStatus> evtArgs)
		{
			lock (_lock)
			{
				_configurationStatus = evtArgs.Value;
			}
		}

		/// <summary>
		/// Trims each argument and joins them with single spaces. A single argument is returned as
		/// is, untrimmed.
		/// </summary>
		private static string AppendArguments(params string[] args)
		{
			if (args.Length < 0)
			{
				return null;
			}

			if (args.Length == 1)
			{
				return args[0];
			}

			var sb = new StringBuilder(args[0].Trim());
			for (int i = 1; i < args.Length; i++)
			{
				// Skips the separator while the builder is still empty. For example, "" and "abc"
				// give "abc", while " -v " and "abc" give "-v abc".
				if (sb.Length > 0)
				{
					sb.Append(' ');
				}
				sb.Append(args[i].Trim());
			}

			return sb.ToString();
		}
	}
}
