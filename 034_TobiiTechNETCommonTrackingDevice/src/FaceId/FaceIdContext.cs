/*
 * Tracks face id enrollment for the user named by a user-name provider on the current device, and
 * serves as both an enrollment command interface and stream readiness. The constructor, every
 * device change and every user name change run SetUserParameterAndCheckEnrolled, which pushes a
 * user id hashed from the name to the device and reads back the device's state. Enroll and
 * ClearEnrollment also update the flags, as do state messages that arrive through Send once
 * StartStream has attached this object to the publisher. Dispose removes both handlers and
 * detaches from the publisher.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling;
using Tobii.Tech.NETCommon.TrackingDevice.Extensions;
using DeviceAdapter = Tobii.Experience.Streaming.DeviceAdapter;
using Domain = Tobii.Experience.Streaming.Domain;

namespace Tobii.Tech.NETCommon.TrackingDevice.FaceId
{
    internal class FaceIdContext : IFaceIdEnrollmentSubscription, IFaceIdStreamReadiness, IReceiver<FaceIdStateData>
    {
        private readonly DeviceAdapter.Devices.IDevices _devices;
        private readonly Domain.Streams.Device.IDeviceStreams _deviceStreams;
        private readonly IUserNameProvider _userNameProvider;
        private bool _enrolled;

        internal FaceIdContext(
            DeviceAdapter.Devices.IDevices devices, 
            Domain.Streams.Device.IDeviceStreams deviceStreams, 
            IUserNameProvider userNameProvider)
        {
            _devices = devices;
            _deviceStreams = deviceStreams;
            _userNameProvider = userNameProvider;

            // Subscribed before the first check so a user name change is never missed; both
            // handlers are removed in Dispose.
            _userNameProvider.Changed += UserNameChanged;
            _devices.Changed += OnDevicesChanged;
            SetUserParameterAndCheckEnrolled();
        }

        /// <summary>
        /// ReadinessChanged is raised after every re-check, even when Enrolled keeps its value.
        /// When Enrolled does change, listeners are notified twice.
        /// </summary>
        private void OnDevicesChanged(object sender, DeviceAdapter.Device.IInternalDevice e)
        {
            SetUserParameterAndCheckEnrolled();
            ReadinessChanged?.Invoke(this, EventArgs.Empty);
        }

        public CommandInterfaceType Type => CommandInterfaceType.FaceIdEnrollment;

        public event EventHandler<bool> IsEnrolledChanged;
        public event EventHandler<FaceIdStateData> FaceIdStateChanged;
        public event EventHandler ReadinessChanged;

        public bool Enrolled
        {
            get => _enrolled;
            // Events fire only on a real change: IsEnrolledChanged fires first with the new value,
            // then ReadinessChanged.
            private set
            {
                if (_enrolled == value)
                    return;
                _enrolled = value;
                IsEnrolledChanged?.Invoke(this, _enrolled);
                ReadinessChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ReEnrollmentNeeded { get; private set; }

        public bool DeviceReady
        {
            get
            {
                return _devices.Device != null && _devices.Device.Capabilities.HasCapability(DeviceAdapter.Capability.DeviceCapability.FaceIdEnroll);
            }
        }

        /// <summary>
        /// Readiness here means enrollment alone, and device support is reported separately through
        /// DeviceReady.
        /// </summary>
        public bool IsReady => Enrolled;

        /// <summary>
        /// The user parameters are sent before attaching, so later state messages refer to the
        /// current user. If the parameters fail, that code is returned and nothing is attached. The
        /// attach call blocks the caller until it completes.
        /// </summary>
        public ResultCode StartStream()
        {
            if (!DeviceReady)
                return ResultCode.OperationUnavailable;

            var setParameterResult = _devices.Device.SetParameters(GetFaceIdParameters());
            if (setParameterResult != ResultCode.Ok)
                return setParameterResult;

            _deviceStreams.FaceIdState.Publisher.Attach(this).GetAwaiter().GetResult();
            return ResultCode.Ok;
        }

        public ResultCode StopStream()
        {
            if (!DeviceReady)
                return ResultCode.OperationUnavailable;

            _deviceStreams.FaceIdState.Publisher.Detach(this);
            return ResultCode.Ok;
        }

        public void UpdateEnrolledState()
        {
            SetUserParameterAndCheckEnrolled();
        }

        /// <summary>
        /// The device call result is checked first. Only on success does the enroll outcome count:
        /// Ok sets Enrolled and clears ReEnrollmentNeeded, and any other outcome leaves both flags
        /// as they were.
        /// </summary>
        public ResultCode Enroll()
        {
            if (!DeviceReady)
                return ResultCode.OperationUnavailable;

            var faceIdParameters = GetFaceIdParameters();
            var enrollResult = _devices.Device.Enroll(faceIdParameters, out var result);
            if (enrollResult != ResultCode.Ok)
                return enrollResult;

            if (result == FaceIdEnrollResult.Ok)
            {
                Enrolled = true;
                ReEnrollmentNeeded = false;
            }

            return result.ToResultCode();
        }

        /// <summary>
        /// On failure the device code is returned and both flags stay as they were.
        /// </summary>
        public ResultCode ClearEnrollment()
        {
            if (!DeviceReady)
                return ResultCode.OperationUnavailable;

            var faceIdParameters = GetFaceIdParameters();
            var enrollClearResult = _devices.Device.EnrollClear(faceIdParameters);

            if (enrollClearResult != ResultCode.Ok)
            {
                return enrollClearResult;
            }

            Enrolled = false;
            ReEnrollmentNeeded = false;
            return ResultCode.Ok;
        }

        private FaceIdParameters GetFaceIdParameters()
        {
            var parameters = new FaceIdParameters();
            // A null name is treated as empty, which gives user id 0. For example, "ab" gives
            // 0*31+97 = 97, then 97*31+98 = 3105.
            var userName = _userNameProvider.UserName ?? string.Empty;
            // The id is a fixed hash of the user name (hash * 31 + char), so the same name maps to
            // the same id in every process and part; two names with the same hash share an id.
            parameters.userId = userName.Aggregate(0u, (hash, c) => hash * 31 + c);
            return parameters;
        }

        private ResultCode SetUserParameterAndCheckEnrolled()
        {
            
            // Without a device or the FaceIdEnroll capability, both flags are reset, and this can
            // raise the enrollment events.
            if (!DeviceReady)
            {
                ReEnrollmentNeeded = false;
                Enrolled = false;
                return ResultCode.OperationUnavailable;
            }

            var faceIdParameters = GetFaceIdParameters();
            var setParametersResult = _devices.Device.SetParameters(faceIdParameters);
            // When the device rejects the parameters, the state is still read to detect
            // NeedReEnroll, but the SetParameters failure code is returned and Enrolled is left
            // unchanged. This is the only place ReEnrollmentNeeded becomes true.
            if (setParametersResult != ResultCode.Ok)
            {
                var getStateResult = _devices.Device.GetState(out var faceIdState);
                if (getStateResult != ResultCode.Ok)
                    return getStateResult;
                if (faceIdState.Status == FaceIdStatus.NeedReEnroll)
                    ReEnrollmentNeeded = true;
                return setParametersResult;
            }

            var result = _devices.Device.GetState(out var state);
            if (result != ResultCode.Ok)
                return result;
            // On success Enrolled follows the device status, and ReEnrollmentNeeded is left as it
            // was.
            Enrolled = StatusIsEnrolled(state.Status);
            
            return ResultCode.Ok;
        }

        private void UserNameChanged(object sender, EventArgs e)
        {
            SetUserParameterAndCheckEnrolled();
        }

        public void Dispose()
        {
            _userNameProvider.Changed -= UserNameChanged;
            _devices.Changed -= OnDevicesChanged;
            _deviceStreams.FaceIdState.Publisher.Detach(this);
        }

        private void OnFaceIdState(FaceIdStateData state)
        {
            this.LogDebug($"{nameof(FaceIdContext)} - face id status {state.Status}");

            // Enrolled is updated before FaceIdStateChanged fires, so handlers of that event
            // already see the new value.
            Enrolled = StatusIsEnrolled(state.Status);
            FaceIdStateChanged?.Invoke(this, state);
        }

        public async Task Send(FaceIdStateData message)
        {
            OnFaceIdState(message);
        }

        /// <summary>
        /// Every status other than these two counts as enrolled.
        /// </summary>
        private bool StatusIsEnrolled(FaceIdStatus status) =>
            status != FaceIdStatus.NotEnrolled && status != FaceIdStatus.NeedReEnroll;

        public void Refresh()
        {
            UpdateEnrolledState();
        }
    }
}
