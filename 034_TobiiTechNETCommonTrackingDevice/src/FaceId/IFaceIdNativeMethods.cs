/*
 * Face id device operations: subscribing to state updates through a callback, enrolling, clearing
 * enrollment, setting user parameters and reading state. Each operation reports a ResultCode, and
 * FaceIdNativeMethods implements them over the stream engine.
 */
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;

namespace Tobii.Tech.NETCommon.TrackingDevice.FaceId
{
    internal interface IFaceIdNativeMethods
    {
        ResultCode StateSubscribe(FaceIdStateCallback callback);
        ResultCode StateUnsubscribe();
        ResultCode Enroll(FaceIdParameters parameters, out FaceIdEnrollResult result);
        ResultCode EnrollClear(FaceIdParameters parameters);
        ResultCode SetParameters(FaceIdParameters parameters);
        ResultCode GetState(out FaceIdStateData state);
    }
}
