/*
 * Keeps eye tracker info for whichever host the host manager reports as active, and serves it as
 * state. The constructor and host-change handler subscribe to the active host's info event. Each
 * new, unequal info value rebuilds a cached state bag and pushes it to the state manager. GetState
 * answers reads under the info path from that cache. The host lock is always taken before the info
 * lock, never the other way round.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Common.Statistics;

namespace Tobii.EyeX.Server.Common
{
    public class EyeTrackingInfoProvider : IStateProvider
    {
        private static readonly PropertyPath EyeTrackingInfoPropertyPath = new PropertyPath("eyeTracking.info");
        private static readonly PropertyPath SubplatformTypePropertyPath = new PropertyPath("internal.eyeTracking.info.subplatformType");
        private IEyeTrackingHost _eyeTrackingHost;
        private readonly IStateManager _stateManager;
        private EyeTrackerInfo _eyeTrackerInfo;
        private IStateBag _eyeTrackerInfoCachedAsStateBag;
        private readonly object _hostlock = new object();
        private readonly object _eyeTrackerInfoLock = new object();
        /// <summary>
        /// Only these two paths are offered; GetState answers exactly these, with nested paths
        /// under the info path also allowed.
        /// </summary>
        private readonly ConcurrentBag<PropertyPath> _providesPaths = new ConcurrentBag<PropertyPath>
        {
            EyeTrackingInfoPropertyPath,
            SubplatformTypePropertyPath
        };

        public EyeTrackingInfoProvider(IEyeTrackingHostManager eyeTrackingHostManager, IStateManager stateManager)
        {
            _stateManager = stateManager;
            eyeTrackingHostManager.HostChanged += OnHostChanged;

            // Seeds the cache from the field's value before any update, so GetState has a bag even
            // if the first update is skipped as equal.
            _eyeTrackerInfoCachedAsStateBag = StateBag.CreateForValue("eyeTracking.info", _eyeTrackerInfo.ConvertToPropertyBag());

            // Updating the eye tracking info from within a lock for now, to make sure we don't have multiple threads messing it up while it's updated.
            lock (_hostlock)
            {
                _eyeTrackingHost = eyeTrackingHostManager.CurrentActiveHost;
                _eyeTrackingHost.EyeTrackerInfoChanged += EyeTrackingHostOnEyeTrackerInfoChanged;
                UpdateEyeTrackingInfo(_eyeTrackingHost.EyeTrackerInfo);
            }
        }

        /// <summary>
        /// The sender must be the host manager, since it is cast to one to read the new active
        /// host.
        /// </summary>
        private void OnHostChanged(object sender, EventArgs args)
        {
            lock (_hostlock)
            {
                // Unsubscribing before the swap stops the old host's info events from overwriting
                // the new host's info.
                _eyeTrackingHost.EyeTrackerInfoChanged -= EyeTrackingHostOnEyeTrackerInfoChanged;
                _eyeTrackingHost = ((IEyeTrackingHostManager)sender).CurrentActiveHost;
                _eyeTrackingHost.EyeTrackerInfoChanged += EyeTrackingHostOnEyeTrackerInfoChanged;
                UpdateEyeTrackingInfo(_eyeTrackingHost.EyeTrackerInfo);
            }
        }

        private void EyeTrackingHostOnEyeTrackerInfoChanged(object sender, EyeTrackerInfo eyeTrackerInfo)
        {
            UpdateEyeTrackingInfo(eyeTrackerInfo);
        }

        private void UpdateEyeTrackingInfo(EyeTrackerInfo eyeTrackerInfo)
        {
            lock (_eyeTrackerInfoLock)
            {
                // Equal info is dropped, so the state manager is not told about duplicates.
                if (_eyeTrackerInfo.Equals(eyeTrackerInfo))
                {
                    return;
                }

                _eyeTrackerInfo = eyeTrackerInfo;
                _eyeTrackerInfoCachedAsStateBag = StateBag.CreateForValue("eyeTracking.info", _eyeTrackerInfo.ConvertToPropertyBag());

                // The tracker id is set only for a non-empty serial number, so a null or empty
                // serial leaves the previous id in place.
                if (!string.IsNullOrEmpty(_eyeTrackerInfo.SerialNumber))
                {
                    // This could be better with some dependency setup
                    StatisticRecorderWrapper.SetTrackerId(_eyeTrackerInfo.SerialNumber);
                }

                // Publishing inside the lock keeps the published bag in step with the cached
                // field.
                _stateManager.SetState(_eyeTrackerInfoCachedAsStateBag);
            }
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // Matches the info path or any path nested under it, returning that node from the
            // cache.
            if (EyeTrackingInfoPropertyPath.RepresentsSupersetOf(pathToState))
            {
                lock (_eyeTrackerInfoLock)
                {
                    return Task.FromResult(_eyeTrackerInfoCachedAsStateBag.GetNode(pathToState));
                }
            }

            if (SubplatformTypePropertyPath.Equals(pathToState))
            {
                lock (_eyeTrackerInfoLock)
                {
                    // A null subplatform type is reported as an empty string.
                    return Task.FromResult(StateBag.CreateForValue(SubplatformTypePropertyPath, _eyeTrackerInfo.SubplatformType ?? string.Empty) as IStateBag);
                }
            }

            // Paths this provider does not own give a completed task holding null.
            return Task.FromResult<IStateBag>(null);
        }

        public IEnumerable<PropertyPath> ProvidesPaths => _providesPaths;
    }
}
