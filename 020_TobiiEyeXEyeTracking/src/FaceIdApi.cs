/*
 * Thin pass-through from the IFaceIdApi interface to the native face-ID interop calls, so that
 * FaceIdHelper can be given this implementation or another one. Each method forwards the device
 * handle and its arguments unchanged and returns the native tobii_error_t as it is, with no
 * logging or mapping.
 */
using System;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking
{
    internal class FaceIdApi : IFaceIdApi
    {
        public tobii_error_t StateSubscribe(IntPtr device, tobii_face_id_state_callback_t callback)
        {
            // The user-data pointer is always IntPtr.Zero, so callbacks receive a zero pointer;
            // FaceIdHelper's callback never reads it.
            return InternalInterop.tobii_face_id_state_subscribe(device, callback, IntPtr.Zero);
        }

        public tobii_error_t StateUnsubscribe(IntPtr device)
        {
            return InternalInterop.tobii_face_id_state_unsubscribe(device);
        }

        public tobii_error_t Enroll(IntPtr device, ref tobii_face_id_parameters_t parameters, out tobii_face_id_enroll_result_t result)
        {
            return InternalInterop.tobii_face_id_enroll(device, ref parameters, out result);
        }

        public tobii_error_t EnrollClear(IntPtr device, ref tobii_face_id_parameters_t parameters)
        {
            return InternalInterop.tobii_face_id_enroll_clear(device, ref parameters);
        }

        public tobii_error_t SetParameters(IntPtr device, ref tobii_face_id_parameters_t parameters)
        {
            return InternalInterop.tobii_set_face_id_parameters(device, ref parameters);
        }

        public tobii_error_t GetState(IntPtr device, out tobii_face_id_state_t state)
        {
            return InternalInterop.tobii_get_face_id_state(device, out state);
        }
    }
}
