/*
 * Publishes the enabled and availability state of the gaze, presence and head pose streams to the
 * state manager under the capabilities path. Host switches from the host manager, and the current
 * host's capability and configuration-status events, all run under one lock and update cached
 * per-stream containers. Whenever a cached value changes, the whole capabilities bag is pushed
 * through SetState. Gaze is also forced to enabled when the host reports it available but
 * disabled, the session is unlocked and configuration has succeeded. GetState answers reads for
 * the root, per-stream and per-field paths from the same cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Events;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.EyeTracking
{
    public class CapabilitiesProvider : IStateProvider
    {
        public CapabilitiesProvider(IEyeTrackingHostManager eyeTrackingHostManager, IStateManager stateManager)
        {
            _stateManager = stateManager;

            // Every capability starts as NotAvailable and disabled until a host reports otherwise.
            // The three paths give where its node, enabled flag and availability are published.
            var gazeCapability = new CapabilityContainer(new Capability
            {
                Id = StreamTypeBits.Gaze,
                Availability = Availability.NotAvailable,
                Enabled = false,
            }, CapabilitiesGazePath, CapabilitiesGazeEnabledPath, CapabilitiesGazeAvailabilityPath);

            var presenceCapability = new CapabilityContainer(new Capability
            {
                Id = StreamTypeBits.Presence,
                Availability = Availability.NotAvailable,
                Enabled = false,
            }, CapabilitiesPresencePath, CapabilitiesPresenceEnabledPath, CapabilitiesPresenceAvailabilityPath);

            var headPoseCapability = new CapabilityContainer(new Capability
            {
                Id = StreamTypeBits.HeadPose,
                Availability = Availability.NotAvailable,
                Enabled = false
            }, CapabilitiesHeadPosePath, CapabilitiesHeadPoseEnabledPath, CapabilitiesHeadPoseAvailabilityPath);

            // The map's keys are fixed here to these three streams; later code only replaces the
            // Capability inside a container and never adds or removes entries.
            _capabilityContainerMap.AddOrUpdate(StreamTypeBits.Gaze, gazeCapability, (_, __) => gazeCapability);
            _capabilityContainerMap.AddOrUpdate(StreamTypeBits.Presence, presenceCapability, (_, __) => presenceCapability);
            _capabilityContainerMap.AddOrUpdate(StreamTypeBits.HeadPose, headPoseCapability, (_, __) => headPoseCapability);

            // Host switches go to OnHostChanged, which moves the per-host subscriptions to the
            // manager's newly active host.
            eyeTrackingHostManager.HostChanged += OnHostChanged;

            // This only records the flag; a change to it takes effect at the next capability or
            // configuration-status update, not immediately.
            _stateManager.CreateSimpleStateChangedNotifier<bool>((PropertyPath)"global.session.unlocked", unlocked =>
            {
                _sessionUnlocked = unlocked;
            });

            // Subscribing and the first update happen under the lock, so a host event handled
            // meanwhile waits until the initial cache and publish are done.
            lock (_hostlock)
            {
                _eyeTrackingHost = eyeTrackingHostManager.CurrentActiveHost;
                _configurationStatus = _eyeTrackingHost.ConfigurationStatus;
                _eyeTrackingHost.CapabilitiesChanged += OnHostCapabilitiesChanged;
                _eyeTrackingHost.ConfigurationStatusChanged += OnHostConfigurationStatusChanged;
                UpdateCachedCapabilities(_eyeTrackingHost.Capabilities);
            }
        }

        // React to capabilities changing: ie. from configuration etc.
        private void OnHostChanged(object sender, EventArgs e)
        {
            lock (_hostlock)
            {
                // Detaching from the old host first keeps its later events from overwriting the
                // cache that now belongs to the new host.
                _eyeTrackingHost.CapabilitiesChanged -= OnHostCapabilitiesChanged;
                _eyeTrackingHost.ConfigurationStatusChanged -= OnHostConfigurationStatusChanged;

                // The sender is the manager the constructor subscribed to, so this reads the host
                // that has just become active.
                _eyeTrackingHost = ((IEyeTrackingHostManager)sender).CurrentActiveHost;
                // Reads the new host's status before recomputing, so the gaze check below sees it
                // rather than the old host's status. It is read before subscribing: the host raises
                // its status event under its own lock, and the handlers take _hostlock.
                _configurationStatus = _eyeTrackingHost.ConfigurationStatus;
                _eyeTrackingHost.CapabilitiesChanged += OnHostCapabilitiesChanged;
                _eyeTrackingHost.ConfigurationStatusChanged += OnHostConfigurationStatusChanged;
                UpdateCachedCapabilities(_eyeTrackingHost.Capabilities);
            }
        }

        /// <summary>
        /// This takes the same lock as host switches and status events, so cache updates never
        /// interleave.
        /// </summary>
        private void OnHostCapabilitiesChanged(object sender, IEnumerable<Capability> caps)
        {
            lock (_hostlock)
            {
                UpdateCachedCapabilities(caps);
            }
        }

        private void OnHostConfigurationStatusChanged(object sender, GenericEventArgs<ConfigurationStatus> e)
        {
            lock (_hostlock)
            {
                UpdateCachedCapabilities(e.Value);
            }
        }

        // React to configuration status changing: when not locked & completed, it means we have a working configuration, must adjust capabilities
        private void UpdateCachedCapabilities(ConfigurationStatus configurationStatus)
        {
            // The status is stored even when nothing changes, so later capability updates test
            // gaze against the latest status.
            _configurationStatus = configurationStatus;
            if (AdjustCapabilitiesForConfigurationStatus())
            {
                // Changes were applicable to a CapabilityContainer - saveProperties to publish
                _stateManager.SetState(GetAllCapabilitiesStateBag());
            }
        }

        private void UpdateCachedCapabilities(IEnumerable<Capability> capabilities)
        {
            // The list is materialized once because it is searched once per stream below and again
            // in the removal pass.
            var caps = capabilities.ToList();

            var capsHaveChanged = false;

            // Update cached capabilities which are supported by the backend
            foreach (var streamType in _capabilityContainerMap.Keys)
            {
                // Capability is a struct, so FirstOrDefault yields default(Capability) when the
                // host lists no entry for this stream, and the next test treats that value as
                // absent.
                var cap = caps.FirstOrDefault(capability => capability.Id.Equals(streamType));
                if (cap != default(Capability) && _capabilityContainerMap.TryGetValue(streamType, out var container))
                {
                    var old = container.Capability;
                    container.Capability = cap;
                    // The Id matches by construction, so only Enabled and Availability decide
                    // whether to republish; replacing a value with an identical one leaves
                    // capsHaveChanged false.
                    if (old.Enabled != cap.Enabled || old.Availability != cap.Availability)
                    {
                        capsHaveChanged = true;
                    }
                }
            }

            // Disable all capabilities no longer supported by backend
            _capabilityContainerMap
                .Where(x => !caps.Any(y => y.Id.Equals(x.Key)))
                .Select(x => x.Value)
                .ToList()
                .ForEach(c =>
                {
                    // A stream the host no longer lists is reset to NotAvailable and disabled. It is
                    // marked changed even if it already was, so each such report republishes.
                    c.Capability = new Capability
                    {
                        Id = c.Capability.Id,
                        Availability = Availability.NotAvailable,
                        Enabled = false,
                    };
                    capsHaveChanged = true;
                });

            // This runs after the host values are copied in, because the copy can turn gaze back
            // to disabled. For example, the host reports gaze Available and not Enabled, the
            // session is unlocked and the status is ConfigurationSucceeded: the copy sets Enabled
            // to false, and this call sets it back to true and returns true.
            capsHaveChanged |= AdjustCapabilitiesForConfigurationStatus();

            if (capsHaveChanged)
            {
                // A single SetState with the full bag covers all three streams, even if only one
                // changed.
                _stateManager.SetState(GetAllCapabilitiesStateBag());
            }
        }

        /// <summary>
        /// This returns true only when it actually switched gaze from disabled to enabled. If gaze
        /// is already enabled or not Available, the query finds no container and nothing changes.
        /// Every caller holds _hostlock.
        /// </summary>
        private bool AdjustCapabilitiesForConfigurationStatus()
        {
            // Every caller holds _hostlock.
            var gazeContainer = _capabilityContainerMap
                .Where(kvp => kvp.Key == StreamTypeBits.Gaze)
                .Select(kvp => kvp.Value)
                .FirstOrDefault(container => container.Capability.Availability == Availability.Available && !container.Capability.Enabled);
            // All three conditions must hold; otherwise the host's own Enabled value for gaze
            // stands.
            if (gazeContainer == null || _sessionUnlocked == false || _configurationStatus != ConfigurationStatus.ConfigurationSucceeded)
            {
                return false;
            }
            gazeContainer.Capability = new Capability
            {
                Id = StreamTypeBits.Gaze,
                Availability = Availability.Available,
                Enabled = true,
            };
            return true;
        }


        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // For the root path, the reply is the same full bag that updates publish.
            if (pathToState.Path == CapabilitiesPath.Path)
            {
                return Task.FromResult<IStateBag>(GetAllCapabilitiesStateBag());
            }

            // Publish all available nodes from toplevel with availibility (and maybe enabled)
            var container = _capabilityContainerMap.Values.SingleOrDefault(x => pathToState.Path == x.ParentPath.Path);
            // Each stream has its own parent path, so SingleOrDefault finds at most one match; the
            // reply holds both fields of that stream.
            if (container != null)
            {
                return Task.FromResult<IStateBag>(
                    StateBag.CreateForValue(
                        container.ParentPath.Path,
                        container.ToPropertyBag()
                    )
                );
            }
            // Publish all availability as toplevel and enabled under enabled
            foreach (var item in _capabilityContainerMap.Values)
            {
                // A field path returns only the single value at exactly the path requested.
                if (pathToState.Path == item.EnabledPath.Path)
                {
                    return Task.FromResult<IStateBag>(
                        StateBag.CreateForValue(
                            item.EnabledPath,
                            item.Capability.Enabled
                        )
                    );
                }
                else if (pathToState.Path == item.AvailabilityPath.Path)
                {
                    return Task.FromResult<IStateBag>(
                        StateBag.CreateForValue(
                            item.AvailabilityPath,
                            item.Capability.Availability
                        )
                    );
                }
            }
            // An unknown path completes with a null bag rather than a faulted task.
            return Task.FromResult<IStateBag>(null);
        }

        /// <summary>
        /// Only the root capabilities path is listed here; the per-stream and per-field paths are
        /// answered by GetState but not advertised.
        /// </summary>
        public IEnumerable<PropertyPath> ProvidesPaths => _providesPath;

        private StateBag GetAllCapabilitiesStateBag()
        {
            var capabilitiesPropertyBagBuilder = new PropertyBagBuilder();
            foreach (var container in _capabilityContainerMap.Values)
            {
                // Each stream's two-field bag is keyed under the leaf of its parent path, so the
                // root bag nests one entry per stream.
                capabilitiesPropertyBagBuilder.Add(container.ParentPath.Leaf().Path, container.ToPropertyBag());
            }

            return StateBag.CreateForValue(CapabilitiesPath, capabilitiesPropertyBagBuilder.Build());
        }

        internal static readonly PropertyPath CapabilitiesPath = new PropertyPath("capabilities");
        internal static readonly PropertyPath CapabilitiesGazePath = new PropertyPath("capabilities.gazeTracking");
        internal static readonly PropertyPath CapabilitiesGazeAvailabilityPath = new PropertyPath("capabilities.gazeTracking.availability");
        internal static readonly PropertyPath CapabilitiesGazeEnabledPath = new PropertyPath("capabilities.gazeTracking.enabled");
        internal static readonly PropertyPath CapabilitiesPresencePath = new PropertyPath("capabilities.presence");
        internal static readonly PropertyPath CapabilitiesPresenceAvailabilityPath = new PropertyPath("capabilities.presence.availability");
        internal static readonly PropertyPath CapabilitiesPresenceEnabledPath = new PropertyPath("capabilities.presence.enabled");
        internal static readonly PropertyPath CapabilitiesHeadPosePath = new PropertyPath("capabilities.headpose");
        internal static readonly PropertyPath CapabilitiesHeadPoseAvailabilityPath = new PropertyPath("capabilities.headpose.availability");
        internal static readonly PropertyPath CapabilitiesHeadPoseEnabledPath = new PropertyPath("capabilities.headpose.enabled");

        #region Internal type

        /// <summary>
        /// Pairs a stream's current Capability with the three paths it is read and published at.
        /// Only Capability is settable, and callers replace it whole.
        /// </summary>
        private class CapabilityContainer : IPropertyBagConvertible
        {
            public Capability Capability { get; set; }
            public PropertyPath ParentPath { get; }
            public PropertyPath EnabledPath { get; }
            public PropertyPath AvailabilityPath { get; }

            public CapabilityContainer(Capability capability,
                                       PropertyPath parentPath,
                                       PropertyPath enabledPath,
                                       PropertyPath availabilityPath)
            {
                Capability = capability;
                ParentPath = parentPath;
                EnabledPath = enabledPath;
                AvailabilityPath = availabilityPath;
            }

            /// <summary>
            /// Builds a bag with the enabled and availability values, each keyed by the leaf of its
            /// own field path.
            /// </summary>
            public IPropertyBag ConvertToPropertyBag()
            {
                var builder = new PropertyBagBuilder();
                builder.Add(EnabledPath.Leaf().Path, Capability.Enabled);
                builder.Add(AvailabilityPath.Leaf().Path, Capability.Availability);
                return builder.Build();
            }
        }

        #endregion Internal type

        private IEyeTrackingHost _eyeTrackingHost;
        /// <summary>
        /// Guards _eyeTrackingHost, _configurationStatus and every write to a container's
        /// Capability; the constructor and all host handlers take it.
        /// </summary>
        private readonly object _hostlock = new object();
        private readonly IStateManager _stateManager;

        private readonly ConcurrentBag<PropertyPath> _providesPath = new ConcurrentBag<PropertyPath>
        {
            CapabilitiesPath,
        };

        private readonly ConcurrentDictionary<StreamTypeBits, CapabilityContainer> _capabilityContainerMap =
            new ConcurrentDictionary<StreamTypeBits, CapabilityContainer>();

        /// <summary>
        /// Starts false, so gaze is not force-enabled until the state manager reports that the
        /// session is unlocked.
        /// </summary>
        private bool _sessionUnlocked = false;
        /// <summary>
        /// Holds the last status seen from the current host; it is replaced on each status event
        /// and on each host switch.
        /// </summary>
        private ConfigurationStatus _configurationStatus;
    }
}
