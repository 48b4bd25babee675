/*
 * Declares what a device wrapper offers: its native handle, one event per data stream, device
 * info, callback processing control, and Dispose.
 */
using System;

namespace Tobii.StreamEngine.Net
{
    public interface IEyeTracker
    {
        IntPtr Context { get; }
        event tobii_notifications_callback_t Notification;
        event tobii_gaze_data_callback_t GazeData;
        event tobii_gaze_origin_callback_t GazeOrigin;
        event tobii_eye_position_normalized_callback_t EyePositionNormalized;
        event tobii_gaze_point_callback_t GazePoint;
        event tobii_user_presence_callback_t UserPresence;
        event tobii_head_pose_callback_t HeadPose;
        event tobii_user_position_guide_callback_t UserPositionGuide;
        /// <summary>
        /// The interface does not extend IDisposable, so a using statement needs the concrete type
        /// or a cast.
        /// </summary>
        void Dispose();
        tobii_device_info_t GetDeviceInfo();
        tobii_error_t ProcessCallbacks();
        void StartProcessingCallbacks();
        void StopProcessingCallbacks();
    }
}
