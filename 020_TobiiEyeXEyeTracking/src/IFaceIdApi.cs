/*
 * Abstraction over the native face-ID calls, each taking the tracker device handle and returning
 * the native error code, so FaceIdHelper can be given another implementation.
 */
using System;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking
{
    internal interface IFaceIdApi
    {
        tobii_error_t StateSubscribe(IntPtr device, tobii_face_id_state_callback_t callback);
        tobii_error_t StateUnsubscribe(IntPtr device);
        tobii_error_t Enroll(IntPtr device, ref tobii_face_id_parameters_t parameters, out tobii_face_id_enroll_result_t result);
        tobii_error_t EnrollClear(IntPtr device, ref tobii_face_id_parameters_t parameters);
        tobii_error_t SetParameters(IntPtr device, ref tobii_face_id_parameters_t parameters);
        tobii_error_t GetState(IntPtr device, out tobii_face_id_state_t state);
    }
}
