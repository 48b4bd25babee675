/*
 * Carries out face id operations through the stream engine's internal interface. Each call is
 * logged with its result code, and that code is returned unchanged. State updates are pushed
 * rather than polled: StateSubscribe stores the callback and attaches this object to the device
 * face id state publisher, which delivers each message to Send, and Send hands it to the callback.
 * StateUnsubscribe detaches it again.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;


namespace Tobii.Tech.NETCommon.TrackingDevice.FaceId
{
    internal class FaceIdNativeMethods : IFaceIdNativeMethods, IReceiver<FaceIdStateData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;
        private readonly IDeviceStreams _deviceStreams;
        private FaceIdStateCallback _callback;

        public FaceIdNativeMethods(
            IStreamEngineWrapper streamEngineWrapper,
            IDeviceStreams deviceStreams)
        {
            _streamEngineWrapper = streamEngineWrapper;
            _deviceStreams = deviceStreams;
        }

        public ResultCode StateSubscribe(FaceIdStateCallback callback)
        {
            // Only one callback is held, so a later subscribe replaces the earlier one.
            _callback = callback;
            // This blocks until the attach completes, and the method then reports Ok whatever the
            // attach did.
            _deviceStreams.FaceIdState.Publisher.Attach(this).GetAwaiter().GetResult();
            return ResultCode.Ok;
        }

        public async Task Send(FaceIdStateData message)
        {
            _callback.Invoke(message);
        }

        public ResultCode StateUnsubscribe()
        {
            // The stored callback is kept after detaching and is replaced on the next subscribe.
            _deviceStreams.FaceIdState.Publisher.Detach(this);
            return ResultCode.Ok;
        }

        public ResultCode Enroll(FaceIdParameters parameters, out FaceIdEnrollResult result)
        {
            var res = _streamEngineWrapper.Internal.FaceIdEnroll(parameters, out result);
            this.LogInfo($"Ran face id enroll for user '{parameters.userId}', result: {res}, {result}");
            return res;
        }

        public ResultCode EnrollClear(FaceIdParameters parameters)
        {
            var res = _streamEngineWrapper.Internal.FaceIdClear(parameters);
            this.LogInfo($"Ran face id enroll clear for user '{parameters.userId}', result: {res}");
            return res;
        }

        public ResultCode SetParameters(FaceIdParameters parameters)
        {
            var res = _streamEngineWrapper.Internal.SetFaceIdParameters(parameters);
            this.LogInfo($"Ran face id set parameter for user '{parameters.userId}', result: {res}");
            return res;
        }

        public ResultCode GetState(out FaceIdStateData state)
        {
            var res = _streamEngineWrapper.Internal.GetFaceIdState(out state);
            this.LogInfo($"Ran face id get state, result: {res}");
            return res;
        }
    }
}
