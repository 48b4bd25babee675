/*
 * Tracks whether the current user has a face-ID enrollment on an eye tracker and whether their
 * face is recognized, and raises an event whenever either value changes. Each operation derives a
 * numeric user id from the user name, passes it with the tracker's Context handle to IFaceIdApi,
 * and maps native error codes to EyeXInternalErrorCode. The constructor sets the parameters and
 * reads the state once to seed Enrolled. After StartStream subscribes, the native callback keeps
 * Enrolled and FaceIdStatus current, and Dispose unsubscribes through StopStream.
 */
using System;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking
{
    public enum FaceIdStatus
    {
        Recognized = 1,
        NotRecognized = 2,
        Unknown = 3,
    }

    public enum FaceIdResult
    {
        NoError = 0,
        EnrollAlreadyStarted = 1,
        EnrollNotStarted = 2,
        EnrollBusy = 3,
        EnrollNoFace = 4,
        EnrollFaceNotAccepted = 5,
        EnrollEmpty = 6,
        Unknown = 7,
    }

    public interface IFaceIdHelper : IDisposable
    {
        bool Enrolled { get; }
        FaceIdStatus FaceIdStatus { get; }

        event EventHandler<FaceIdStatus> FaceIdStatusUpdate;
        event EventHandler<bool> EnrollUpdate;

        EyeXInternalErrorCode Enroll();
        EyeXInternalErrorCode EnrollClear();
        EyeXInternalErrorCode StartStream();
        EyeXInternalErrorCode StopStream();
    }

    internal sealed class FaceIdHelper : DisposableBase, IFaceIdHelper
    {
        private readonly IUserNameProvider _userNameProvider;

        private readonly IEyeTracker _eyeTracker;
        private readonly IFaceIdApi _faceIdApi;
        /// <summary>
        /// Holding the delegate in a field keeps the instance passed to native code referenced for
        /// the helper's lifetime; a temporary delegate could be garbage-collected while native code
        /// still calls it.
        /// </summary>
        private readonly tobii_face_id_state_callback_t _faceIdStateCallback;

        private bool _enrolled;
        public bool Enrolled
        {
            get => _enrolled;
            private set
            {
                // Events fire only on a real change, so repeated identical state reports raise no
                // EnrollUpdate.
                if (_enrolled == value)
                    return;

                _enrolled = value;
                EnrollUpdate?.Invoke(this, _enrolled);
            }
        }

        /// <summary>
        /// Stays Unknown until the first state callback arrives; the constructor's state read
        /// updates only Enrolled.
        /// </summary>
        private FaceIdStatus _faceIdStatus = FaceIdStatus.Unknown;

        public FaceIdStatus FaceIdStatus
        {
            get => _faceIdStatus;
            private set
            {
                if (_faceIdStatus == value)
                    return;

                _faceIdStatus = value;
                FaceIdStatusUpdate?.Invoke(this, _faceIdStatus);
            }
        }

        public event EventHandler<FaceIdStatus> FaceIdStatusUpdate;

        public event EventHandler<bool> EnrollUpdate;

        public FaceIdHelper(IEyeTracker eyeTracker, IUserNameProvider userNameProvider, IFaceIdApi faceIdApi)
        {
            _eyeTracker = eyeTracker;
            _userNameProvider = userNameProvider;
            _faceIdApi = faceIdApi;

            // Assigned before the enrollment check so the field is ready for StartStream; the
            // constructor itself does not subscribe.
            _faceIdStateCallback = FaceIdStateCallback;

            // Runs while the object is still being constructed, so no handler can be attached yet
            // and any EnrollUpdate raised here goes unheard. Failures inside it are caught, so
            // construction does not throw from this call.
            SetUserParameterAndCheckEnrolled();
        }

        public EyeXInternalErrorCode Enroll()
        {
            var parameters = GetFaceIdParameters();
            var result = _faceIdApi.Enroll(_eyeTracker.Context, ref parameters, out var enrollResult);
            // A transport or API failure returns the mapped API error, and enrollResult is not
            // examined.
            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                this.LogInfo($"Failed to run face id enrollment with error code {result}");
                return result.ApiResultToEyeXInternalErrorCode();
            }

            // Only an OK result sets Enrolled; a timeout or rejected face leaves the current value
            // unchanged rather than clearing it.
            if (enrollResult == tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_OK)
            {
                Enrolled = true;
            }

            // An enroll result outside the mapped cases makes this throw
            // ArgumentOutOfRangeException out of Enroll.
            return FaceIdEnrollResultToInternalErrorCode(enrollResult);
        }

        public EyeXInternalErrorCode EnrollClear()
        {
            var parameters = GetFaceIdParameters();
            var result = _faceIdApi.EnrollClear(_eyeTracker.Context, ref parameters);
            // Enrolled is cleared only when the clear call succeeds; on failure the previous value
            // is kept.
            if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                Enrolled = false;
            }

            return result.ApiResultToEyeXInternalErrorCode();
        }

        public EyeXInternalErrorCode StartStream()
        {
            var parameters = GetFaceIdParameters();
            // Parameters are set before subscribing. If setting them fails, the method returns
            // without subscribing.
            var parametersResult = _faceIdApi.SetParameters(_eyeTracker.Context, ref parameters);
            if (parametersResult != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                return parametersResult.ApiResultToEyeXInternalErrorCode();
            }

            var subscribeResult = _faceIdApi.StateSubscribe(_eyeTracker.Context, _faceIdStateCallback);
            if (subscribeResult != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                return subscribeResult.ApiResultToEyeXInternalErrorCode();
            }

            return EyeXInternalErrorCode.NoError;
        }

        public EyeXInternalErrorCode StopStream()
        {
            // Unsubscribes whether or not StartStream succeeded, and returns the native result
            // after mapping.
            return _faceIdApi.StateUnsubscribe(_eyeTracker.Context).ApiResultToEyeXInternalErrorCode();
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // The unsubscribe result is ignored during disposal.
                StopStream();
            }
        }

        /// <summary>
        /// Translates the native enroll outcome into the internal error space. OK maps to NoError.
        /// </summary>
        private static EyeXInternalErrorCode FaceIdEnrollResultToInternalErrorCode(
            tobii_face_id_enroll_result_t enrollResult)
        {
            switch (enrollResult)
            {
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_OK:
                    return EyeXInternalErrorCode.NoError;
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_TIMEOUT:
                    return EyeXInternalErrorCode.FaceIdEnrollTimeout;
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_NO_FACE:
                    return EyeXInternalErrorCode.FaceIdEnrollNoFace;
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_FACE_NOT_ACCEPTED:
                    return EyeXInternalErrorCode.FaceIdEnrollFaceNotAccepted;
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_INTERNAL_ERROR:
                    return EyeXInternalErrorCode.FaceIdEnrollInternalError;
                default:
                    throw new ArgumentOutOfRangeException(nameof(enrollResult), enrollResult, null);
            }
        }

        /// <summary>
        /// NO_USER and any status not listed fall through to Unknown.
        /// </summary>
        public FaceIdStatus GetFaceIdStatus(tobii_face_id_status_t status)
        {
            switch (status)
            {
                case tobii_face_id_status_t.TOBII_FACE_ID_STATUS_RECOGNIZED:
                    return FaceIdStatus.Recognized;
                case tobii_face_id_status_t.TOBII_FACE_ID_STATUS_NOT_RECOGNIZED:
                    return FaceIdStatus.NotRecognized;
                default:
                    return FaceIdStatus.Unknown;
            }
        }

        /// <summary>
        /// Every status except NO_USER counts as enrolled. Enrolled is set before FaceIdStatus, so
        /// EnrollUpdate fires before FaceIdStatusUpdate within a single callback.
        /// </summary>
        private void FaceIdStateCallback(ref tobii_face_id_state_t state, IntPtr userData)
        {
            Enrolled = state.status != tobii_face_id_status_t.TOBII_FACE_ID_STATUS_NO_USER;
            if (!Enrolled)
            {
                this.LogInfo($"Enrolled set to false: status = {state.status}");
            }

            FaceIdStatus = GetFaceIdStatus(state.status);
        }

        private void SetUserParameterAndCheckEnrolled()
        {
            this.LogInfo("Start CheckAvailableAndEnrolled");

            try
            {
                var parameters = GetFaceIdParameters();
                var setParametersResult = _faceIdApi.SetParameters(_eyeTracker.Context, ref parameters);
                if (setParametersResult != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    // A failed parameter call skips the state read entirely.
                    this.LogWarning($"Failed to set face id parameter with error code {setParametersResult}, assuming not enrolled");
                    Enrolled = false;
                    return;
                }

                var getStateResult = _faceIdApi.GetState(_eyeTracker.Context, out var state);
                if (getStateResult != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    this.LogWarning($"Failed to get face id state with error code {getStateResult}, assuming not enrolled");
                    Enrolled = false;
                    return;
                }

                // Uses the same NO_USER rule as the callback, so the startup check and the stream
                // agree on what counts as enrolled.
                Enrolled = state.status != tobii_face_id_status_t.TOBII_FACE_ID_STATUS_NO_USER;
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by the user-name provider, is treated as not
                // enrolled.
                this.LogInfo("Failed to check face id enrolled", e);
                Enrolled = false;
            }
        }

        /// <summary>
        /// Worked example: the name "ab" gives 0*31+97 = 97, then 97*31+98 = 3105. Longer names
        /// wrap around in uint arithmetic when the code runs in an unchecked context.
        /// </summary>
        private tobii_face_id_parameters_t GetFaceIdParameters()
        {
            // The user id is a fixed hash of the user name (hash * 31 + char), so the same name maps
            // to the same id in every process and part.
            return new tobii_face_id_parameters_t { user_id = _userNameProvider.UserName.Aggregate(0u, (hash, c) => hash * 31 + c) };
        }

    }
}
