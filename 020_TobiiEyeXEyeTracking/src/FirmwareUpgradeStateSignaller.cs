/*
 * Publishes firmware update progress as the single state signal.firmwareUpdate.firmwareUpdate. It
 * registers itself as a state provider. Both Signal overloads update a shared
 * FirmwareUpdateInformation under a lock and push it with SetState, while GetState builds a
 * snapshot of it under the same lock. Construction signals Unknown so the state exists from the
 * start.
 */
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tobii.EyeX.EyeTracking
{
    public class FirmwareUpgradeStateSignaller : IFirmwareUpgradeStateSignaller
    {
        #region Fields
        private readonly IStateManager _stateManager;
        /// <summary>
        /// Guards every read and write of _firmwareUpdateInformation so that a snapshot never mixes
        /// fields from two updates.
        /// </summary>
        private readonly object _fwInfoLock = new object();
        private readonly FirmwareUpdateInformation _firmwareUpdateInformation = new FirmwareUpdateInformation();
        private readonly IEnumerable<PropertyPath> _providesPaths = new ConcurrentBag<PropertyPath>
        {
            new PropertyPath("signal.firmwareUpdate.firmwareUpdate")
        };
        #endregion

        public FirmwareUpgradeStateSignaller(IStateManager stateManager)
        {
            _stateManager = stateManager;
            _stateManager.AddProvider(this);
            Signal(FirmwareUpdateInformation.UpdateState.Unknown);
        }

        public IEnumerable<PropertyPath> ProvidesPaths
        {
            get { return _providesPaths; }
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            IStateBag stateBag = null;

            if (pathToState.Path == "signal.firmwareUpdate.firmwareUpdate")
            {
                lock (_fwInfoLock)
                {
                    stateBag = StateBag.CreateForValue("signal.firmwareUpdate.firmwareUpdate".ToPropertyPath(), _firmwareUpdateInformation.ToPropertyBag());
                }
            }
            else
            {
                // Any other path gets an empty bag, still named with the firmware update path
                // rather than the requested one.
                stateBag = StateBag.CreateEmpty("signal.firmwareUpdate.firmwareUpdate".ToPropertyPath());
            }

            // The bag is built synchronously, so the returned task is already completed.
            return Task.FromResult(stateBag);
        }

        public void Signal(FirmwareUpdateInformation.UpdateState state, string message = null)
        {
            lock (_fwInfoLock)
            {
                _firmwareUpdateInformation.State = state;
                _firmwareUpdateInformation.ProcessMessage = message ?? string.Empty;

                // NotRunning clears both versions; any other state keeps the versions from an
                // earlier call. Example: after the versions overload sets both, Signal(NotRunning)
                // leaves both versions and the message empty.
                if (state == FirmwareUpdateInformation.UpdateState.NotRunning)
                {
                    _firmwareUpdateInformation.CurrentVersion = string.Empty;
                    _firmwareUpdateInformation.UpgradeVersion = string.Empty;
                }

                _stateManager.SetState(StateBag.CreateForValue("signal.firmwareUpdate.firmwareUpdate".ToPropertyPath(),
                                        _firmwareUpdateInformation.ToPropertyBag()));
            }
        }

        /// <summary>
        /// Sets both versions and clears the process message, so a message from an earlier call
        /// does not linger.
        /// </summary>
        public void Signal(FirmwareUpdateInformation.UpdateState state, string currentVersion, string upgradeVersion)
        {
            lock (_fwInfoLock)
            {
                _firmwareUpdateInformation.State = state;
                _firmwareUpdateInformation.ProcessMessage = string.Empty;
                _firmwareUpdateInformation.CurrentVersion = currentVersion;
                _firmwareUpdateInformation.UpgradeVersion = upgradeVersion;

                _stateManager.SetState(StateBag.CreateForValue("signal.firmwareUpdate.firmwareUpdate".ToPropertyPath(),
                                                               _firmwareUpdateInformation.ToPropertyBag()));
            }
        }
    }
}
