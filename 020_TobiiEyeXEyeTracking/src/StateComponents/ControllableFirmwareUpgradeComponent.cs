/*
 * Supplies a per-tracker firmware upgrade handler at component.tracker.fwUpgradeHandler for
 * trackers whose platform hardware type equals HardwareType.G6. Activate reads the tracker's
 * low-level URL, platform type and firmware version and builds an upgrade runner, its host and an
 * Is4FwUpgradeHandler. It stores the handler together with the subscriptions that keep its
 * platform type and firmware version current. The getter registered in the constructor reads the
 * same dictionary, so a handler is visible only between Activate and DeActivate. DeActivate
 * disposes the subscriptions and drops the entry.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Reactive.Disposables;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.EyeTracking.DevicesCommunication;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    internal class ControllableFirmwareUpgradeComponent : ValueStateComponentBase
    {
        /// <summary>
        /// Keyed by tracker id; each entry pairs the handler returned by the state getter with the
        /// disposable that owns its state-change subscriptions, so both are created and torn down
        /// together.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<Is4FwUpgradeHandler, IDisposable>> _handlers = new ConcurrentDictionary<string, Tuple<Is4FwUpgradeHandler, IDisposable>>();

        private readonly IStateComponentManager _stateComponentManager;
        private readonly IStateManager _stateManager;
        private readonly IFirmwareUpgradeStateSignaller _firmwareUpgradeStateSignaller;

        [ImportingConstructor]
        public ControllableFirmwareUpgradeComponent(
            [Import] IStateComponentManager stateComponentManager,
            [Import] IStateManager stateManager,
            [Import] IFirmwareUpgradeStateSignaller firmwareUpgradeStateSignaller)
        {
            _stateComponentManager = stateComponentManager;
            _stateManager = stateManager;
            _firmwareUpgradeStateSignaller = firmwareUpgradeStateSignaller;

            // The four paths read in Activate and EvaluateEligibility are declared as needed
            // inputs.
            AddNeededPath(PropertyPath.Parse("component.tracker.platform.hardwareType"), true);
            AddNeededPath(PropertyPath.Parse("component.tracker.lowlevel.url"), true);
            AddNeededPath(PropertyPath.Parse("component.tracker.lowlevel.platformType"), true);
            AddNeededPath(PropertyPath.Parse("component.tracker.lowlevel.firmwareVersion"), true);

            // Returns null for any tracker without an entry, that is, one not yet activated or
            // already deactivated.
            AddValueByGetter<Is4FwUpgradeHandler>(PropertyPath.Parse("component.tracker.fwUpgradeHandler"), trackerId =>
            {
                Tuple<Is4FwUpgradeHandler, IDisposable> handler = null;
                _handlers.TryGetValue(trackerId, out handler);
                return handler == null ? null : handler.Item1;
            }, null);
            Rank = 2000;
        }

        public override bool Activate(string trackerId)
        {
            // A second Activate for the same tracker returns false without building another
            // handler, so subscriptions are not doubled.
            if (_handlers.ContainsKey(trackerId))
            {
                return false;
            }
            // The URL is read once here and never refreshed; only platform type and firmware
            // version are tracked below.
            var url = _stateComponentManager.GetStateValue<string>(PropertyPath.Parse("{" + trackerId + "}.component.tracker.lowlevel.url"));
            var platformType = _stateComponentManager.GetStateValue<string>(PropertyPath.Parse("{" + trackerId + "}.component.tracker.lowlevel.platformType"));
            var firmwareVersion = _stateComponentManager.GetStateValue<string>(PropertyPath.Parse("{" + trackerId + "}.component.tracker.lowlevel.firmwareVersion"));
            var upgradeRunner = new Is4FirmwareUpgradeRunner();
            var upgradeRunnerHost = new Is4FirmwareUpgradeRunnerHost(upgradeRunner, _firmwareUpgradeStateSignaller);
            var handler = new Is4FwUpgradeHandler(_stateManager, upgradeRunnerHost, url) { PlatformType = platformType, FirmwareVersion = firmwareVersion };

            // Keeps the handler's inputs current, so a later CheckDeviceReady uses the tracker's
            // latest platform type and firmware version rather than the values seen at activation.
            var platformTypeTokenChanged = _stateManager
                .CreateSimpleStateChangedObservable<string>(PropertyPath.Parse("{" + trackerId + "}.component.tracker.lowlevel.platformType"))
                .Subscribe(pt => handler.PlatformType = pt);
            var firmwareVersionTokenChanged = _stateManager
                .CreateSimpleStateChangedObservable<string>(PropertyPath.Parse("{" + trackerId + "}.component.tracker.lowlevel.firmwareVersion"))
                .Subscribe(fwv => handler.FirmwareVersion = fwv);

            var disposable = new CompositeDisposable();
            disposable.Add(platformTypeTokenChanged);
            disposable.Add(firmwareVersionTokenChanged);

            // The entry is added only after both subscriptions exist, so DeActivate finds one
            // disposable covering both.
            _handlers.TryAdd(trackerId, Tuple.Create(handler, (IDisposable)disposable));
            return base.Activate(trackerId);
        }

        public override bool DeActivate(string trackerId)
        {
            Tuple<Is4FwUpgradeHandler, IDisposable> handler = null;
            _handlers.TryGetValue(trackerId, out handler);
            if (handler != null)
            {
                // Disposes the subscriptions before removing the entry, so the handler stops
                // receiving updates once it is no longer published.
                handler.Item2.Dispose();
                _handlers.Remove(trackerId);
            }
            return base.DeActivate(trackerId);
        }

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            // Eligible only when the tracker's hardware type string equals HardwareType.G6; the
            // error output is always null.
            return _stateComponentManager.GetStateValue<string>(PropertyPath.Parse("{" + param + "}.component.tracker.platform.hardwareType")) == HardwareType.G6;
        }
    }
}
