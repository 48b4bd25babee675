/*
 * Low-level Face ID calls keyed by FaceIdParameters; each returns a success flag, and Enroll and
 * GetState pass their details back through out parameters.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment
{
    public interface IFaceIdStateActions
    {
        bool Enroll(FaceIdParameters parameters, out FaceIdEnrollResult result);
        bool EnrollClear(FaceIdParameters parameters);
        bool SetParameters(FaceIdParameters parameters);
        bool GetState(out FaceIdStateData state);
    }
}
