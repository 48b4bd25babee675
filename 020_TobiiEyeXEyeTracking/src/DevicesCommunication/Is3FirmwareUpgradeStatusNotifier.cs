/*
 * Turns DeviceState changes from an ITetServerStatusProvider into an AvailabilityStatus and into
 * firmware update signals. The constructor maps the provider's current state, then subscribes,
 * then starts the provider through EnablePolling. Because polling is not started during that first
 * mapping, NotInitialized or NotConnected give NotAvailable there and FirmwareNotChecked
 * afterwards. FwStatus changes are logged and raised through FwStatusChanged from inside the lock.
 * _is3Upgrading records that an in-progress state was seen, so Updated or Failed is signalled once
 * per upgrade.
 */
using System;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
	public class Is3FirmwareUpgradeStatusNotifier : DisposableBase, IFirmwareUpgradeHandler
	{
		private readonly ITetServerStatusProvider _tetServiceStatusProvider;
		private readonly IFirmwareUpgradeStateSignaller _firmwareUpgradeStateSignaler;
		private readonly object _lockObject = new object();
		/// <summary>
		/// Set on FwUpgradeInProgress and cleared by the first FwUpgradeFailed, FwUpgradeDone or
		/// ApplicationReady that follows.
		/// </summary>
		private bool _is3Upgrading;
		private AvailabilityStatus _fwStatus;

		private bool _pollerStarted;

		public Is3FirmwareUpgradeStatusNotifier(ITetServerStatusProvider tetServiceStatusProvider, IFirmwareUpgradeStateSignaller firmwareUpgradeStateSignaler)
		{
			_pollerStarted = false;
			_tetServiceStatusProvider = tetServiceStatusProvider;
			_firmwareUpgradeStateSignaler = firmwareUpgradeStateSignaler;
			HandleDeviceStatus(_tetServiceStatusProvider.DeviceState);
			_tetServiceStatusProvider.DeviceStateChanged += DeviceStatusManagerOnDeviceStateChanged;
			EnablePolling();
		}

		private void DeviceStatusManagerOnDeviceStateChanged(object sender, DeviceState deviceState)
		{
			HandleDeviceStatus(deviceState);
		}

		private void HandleDeviceStatus(DeviceState deviceState)
		{
			this.LogInfo("FirmwareUpdateMgr handles DeviceState " + deviceState);
			try
			{
				switch (deviceState)
				{
					case DeviceState.NotInitialized:
					case DeviceState.NotConnected:
						lock (_lockObject)
						{
							FwStatus = _pollerStarted ? AvailabilityStatus.FirmwareNotChecked : AvailabilityStatus.NotAvailable;
						}
						break;
					case DeviceState.FwUpgradeInProgress:
						lock (_lockObject)
						{
							FwStatus = AvailabilityStatus.FirmwareUpgradeInProgress;
							_is3Upgrading = true;
							// The message passed is the state name, and the signaller blanks both
							// versions for this state.
							_firmwareUpgradeStateSignaler.Signal(FirmwareUpdateInformation.UpdateState.FirmwareUpdateInProgress, deviceState.ToString());
						}
						break;
					case DeviceState.FwUpgradeFailed:
						lock (_lockObject)
						{
							FwStatus = AvailabilityStatus.NotAvailable;
							if (_is3Upgrading)
							{
								_firmwareUpgradeStateSignaler.Signal(FirmwareUpdateInformation.UpdateState.Failed, deviceState.ToString());
								_is3Upgrading = false;
							}
						}
						break;
					case DeviceState.FwUpgradeDone:
					// ApplicationReady counts as a finished upgrade, so a device that comes back
					// ready after FwUpgradeInProgress reports Updated without a separate
					// FwUpgradeDone.
					case DeviceState.ApplicationReady:
						lock (_lockObject)
						{
							FwStatus = AvailabilityStatus.Available;
							if (_is3Upgrading)
							{
								_firmwareUpgradeStateSignaler.Signal(FirmwareUpdateInformation.UpdateState.Updated, deviceState.ToString());
								_is3Upgrading = false;
							}
						}
						break;
					case DeviceState.FwUpgradeReady:
						lock (_lockObject)
						{
							FwStatus = AvailabilityStatus.FirmwareUpgradeNeeded;
						}
						break;
					// Leaves FwStatus unchanged.
					case DeviceState.ExclusiveStrobe:
						break;
					default:
						this.LogWarning("Unhandled device state: " + deviceState);
						break;
				}
			}
			catch (Exception e)
			{
				this.LogWarning("Could not handle device state update: " + e.Message, e);
				// Rethrows after logging, so the failure reaches whoever raised
				// DeviceStateChanged, or the constructor.
				throw;
			}
		}


		public event Action<AvailabilityStatus> FwStatusChanged;

		public AvailabilityStatus FwStatus
		{
			get { return _fwStatus; }
			set
			{
				// Equal values return early with no log and no event.
				if (_fwStatus == value)
					return;
				
				this.LogInfo("FwStatus changed: " + value);

				_fwStatus = value;
				var fwStatusChanged = FwStatusChanged;
				if (fwStatusChanged != null)
					fwStatusChanged(_fwStatus);
			}
		}

		/// <summary>
		/// Both queries go through EnablePolling, which starts the provider at most once, then read
		/// FwStatus; this one is true only for Available.
		/// </summary>
		public bool CheckDeviceReady()
		{
			EnablePolling();
			return FwStatus == AvailabilityStatus.Available;
		}

		public AvailabilityStatus HandleFirmwareUpgrade()
		{
			EnablePolling();
			return FwStatus;
		}

		private void EnablePolling()
		{
			if (!_pollerStarted)
			{
				_pollerStarted = true;
				_tetServiceStatusProvider.Start();
			}
		}
	}
}
