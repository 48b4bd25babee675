/*
 * Publishes face-ID recognition status to the state manager under the "status.faceid" path. It
 * listens to the FaceIdData event of the currently active eye-tracking host and moves that
 * subscription whenever the host manager reports a host change. Host swaps and the initial attach
 * take the same lock, so a single host at a time feeds the state. Direct queries through GetState
 * do not return the last pushed value; they always answer Unknown for the face-ID path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Tobii.EyeX.Framework.States;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.EyeTracking
{
    [Export(typeof(FaceIdStateProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FaceIdStateProvider : IStateProvider, IStateGetter
    {
        private readonly IStateManager _stateManager;
        private IEyeTrackingHost _eyeTrackingHost;
        private readonly object _hostlock = new object();
        /// <summary>
        /// Holds the single path this provider announces through ProvidesPaths.
        /// </summary>
        private readonly ConcurrentBag<PropertyPath> _providesPaths = new ConcurrentBag<PropertyPath> { FaceIdPath };
        
        private static readonly PropertyPath
            FaceIdPath = new PropertyPath("status.faceid");


        [ImportingConstructor]
        public FaceIdStateProvider(IStateManager stateManager, IEyeTrackingHostManager eyeTrackingHostManager)
        {
            _stateManager = stateManager;
            eyeTrackingHostManager.HostChanged += (sender, args) =>
            {
                // Serialises this handler with the initial attach below, so the handler is moved
                // from the old host to the new one without interleaving.
                lock (_hostlock)
                {
                    // Detaching from the previous host first prevents both hosts from pushing
                    // status at the same time.
                    _eyeTrackingHost.FaceIdData -= EyeTrackingHostOnFaceIdData;
                    _eyeTrackingHost = ((IEyeTrackingHostManager)sender).CurrentActiveHost;
                    _eyeTrackingHost.FaceIdData += EyeTrackingHostOnFaceIdData;
                    this.LogInfo($"{nameof(FaceIdStateProvider)}: Eye tracking host changed to {_eyeTrackingHost}");
                }
            };
            lock (_hostlock)
            {
                _eyeTrackingHost = eyeTrackingHostManager.CurrentActiveHost;
                _eyeTrackingHost.FaceIdData += EyeTrackingHostOnFaceIdData;
            }

        }

        private void EyeTrackingHostOnFaceIdData(object sender, FaceIdStatus faceIdStatus)
        {
            // Each status from the host replaces the published state with a new bag for the
            // face-ID path.
            _stateManager.SetState(StateBag.CreateForValue(FaceIdPath, faceIdStatus));
        }

        public IEnumerable<PropertyPath> ProvidesPaths => _providesPaths;

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // Only the face-ID path is answered, and always with Unknown; any other path yields a
            // completed task holding null.
            if (pathToState.Equals("status.faceid"))
                return Task.FromResult(StateBag.CreateForValue(pathToState, FaceIdStatus.Unknown) as IStateBag);
            
            return Task.FromResult<IStateBag>(null);
        }
    }
}
