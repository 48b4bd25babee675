/*
 * Keeps one FirmwareUpdateInformation record and publishes it to the state manager under the
 * single path signal.firmwareUpdate.firmwareUpdate. The constructor registers the instance as a
 * provider and then publishes Idle, so the path holds a value from construction on. Each Signal
 * call edits the record and publishes a property-bag snapshot while holding _fwInfoLock. GetState
 * reads under the same lock, so a reader never sees a half-updated record and publishes happen in
 * call order.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IFirmwareUpgradeStateSignaller))]
    public class FirmwareUpgradeStateSignaller : IFirmwareUpgradeStateSignaller
    {
        private readonly IStateManager _stateManager;

        private readonly object _fwInfoLock = new object();
        /// <summary>
        /// Mutable record shared by both Signal overloads and GetState; any field a call does not
        /// set keeps its previous value.
        /// </summary>
        private readonly FirmwareUpdateInformation _firmwareUpdateInformation = new FirmwareUpdateInformation();

        private readonly IEnumerable<PropertyPath> _providesPaths = new ConcurrentBag<PropertyPath>
        {
            new PropertyPath("signal.firmwareUpdate.firmwareUpdate")
        };

        [ImportingConstructor]
        public FirmwareUpgradeStateSignaller([Import] IStateManager stateManager)
        {
            _stateManager = stateManager;
            _stateManager.AddProvider(this);
            Signal(FirmwareUpdateInformation.UpdateState.Idle);
        }

        public IEnumerable<PropertyPath> ProvidesPaths => _providesPaths;

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            IStateBag result = null;
            // Any other path gets an empty bag, still keyed by the firmware path rather than the
            // requested one.
            if (pathToState.Path == "signal.firmwareUpdate.firmwareUpdate")
            {
                lock (_fwInfoLock)
                {
                    result =
                        StateBag.CreateForValue("signal.firmwareUpdate.firmwareUpdate",
                            _firmwareUpdateInformation.ToPropertyBag());
                }
            }
            else
            {
                result = StateBag.CreateEmpty("signal.firmwareUpdate.firmwareUpdate");
            }
            return Task.FromResult(result);
        }

        public void Signal(FirmwareUpdateInformation.UpdateState state, string message = null)
        {
            lock (_fwInfoLock)
            {
                _firmwareUpdateInformation.State = state;
                _firmwareUpdateInformation.ProcessMessage = message ?? string.Empty;
                // Versions are blanked on entering progress; other states keep whatever versions
                // the record already holds.
                if (state == FirmwareUpdateInformation.UpdateState.FirmwareUpdateInProgress)
                {
                    _firmwareUpdateInformation.CurrentVersion = string.Empty;
                    _firmwareUpdateInformation.UpgradeVersion = string.Empty;
                }
                _stateManager.SetState(StateBag.CreateForValue("signal.firmwareUpdate.firmwareUpdate", _firmwareUpdateInformation.ToPropertyBag()));
            }
        }

        public void Signal(FirmwareUpdateInformation.UpdateState state, string currentVersion, string upgradeVersion)
        {
            lock (_fwInfoLock)
            {
                _firmwareUpdateInformation.State = state;
                // Clears any message left by the other overload, so the published bag carries only
                // the state and versions.
                _firmwareUpdateInformation.ProcessMessage = string.Empty;
                _firmwareUpdateInformation.CurrentVersion = currentVersion;
                _firmwareUpdateInformation.UpgradeVersion = upgradeVersion;
                _stateManager.SetState(StateBag.CreateForValue("signal.firmwareUpdate.firmwareUpdate", _firmwareUpdateInformation.ToPropertyBag()));
            }
        }
    }
}
