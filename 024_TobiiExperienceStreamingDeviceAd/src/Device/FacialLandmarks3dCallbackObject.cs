/*
 * Turns 3D facial landmark samples from the engine into domain FacialLandmarks3dData. The
 * constructor decides once which landmark groups count and how many landmarks each sample yields.
 * Each engine callback then hands the caller a delegate that builds the timestamp, origin,
 * rotation, the per-landmark array and a descriptor for each of six named groups. The group table
 * and the defined-landmark flags given at construction are reused for every sample.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class FacialLandmarks3dCallbackObject
    {
        private readonly Action<FacialLandmarks3dData> _callback;
        private readonly ICaller _caller;

        /// <summary>
        /// Groups kept by the constructor, keyed by group id, with at most one entry per id.
        /// </summary>
        private readonly Dictionary<tobii_facial_landmarks_groups_t, tobii_facial_landmarks_3d_group_t>
            _facialLandmarksGroupsData;

        private readonly tobii_state_bool_t[] _definedLandmarks;

        /// <summary>
        /// Number of landmarks read from each sample: the sum of the lengths of the kept groups.
        /// </summary>
        private readonly int _size;

        internal tobii_facial_landmarks_3d_callback_t Callback { get; private set; }

        public FacialLandmarks3dCallbackObject(Action<FacialLandmarks3dData> callback,
            tobii_facial_landmarks_3d_group_t[] facialLandmarksGroups, tobii_state_bool_t[] definedLandmarks,
            ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
            _facialLandmarksGroupsData = new Dictionary<tobii_facial_landmarks_groups_t, tobii_facial_landmarks_3d_group_t>();
            _definedLandmarks = definedLandmarks;
            // A group is kept only when is_defined is not FALSE and its id has not been seen
            // before. A later duplicate is skipped and its length is not counted. For example, a
            // defined mouth group of length 20 and a defined jaw group of length 17 give _size 37,
            // and a second mouth entry adds nothing.
            foreach (var facialLandmarksGroup in facialLandmarksGroups)
            {
                if (facialLandmarksGroup.is_defined != tobii_state_bool_t.TOBII_STATE_BOOL_FALSE &&
                    !_facialLandmarksGroupsData.ContainsKey(facialLandmarksGroup.group))
                {
                    _facialLandmarksGroupsData.Add(facialLandmarksGroup.group, facialLandmarksGroup);
                    _size += facialLandmarksGroup.length;
                }
            }
        }

        private void CallbackFn(ref tobii_facial_landmarks_3d_t data, IntPtr user_data)
        {
            // A C# lambda cannot capture a ref parameter, so the sample is assigned to a local
            // that the conversion lambda captures.
            var dataCopy = data;

            _caller.AddCall(() => ToFacialLandmarks3dData(ref dataCopy), _callback);
        }

        private FacialLandmarks3dData ToFacialLandmarks3dData(ref tobii_facial_landmarks_3d_t data)
        {
            return new FacialLandmarks3dData
            {
                Timestamp = new Timestamp() {Value = data.timestamp_system_us},
                OriginPosition = new Position
                {
                    X = data.origin_position_mm_xyz.x, Y = data.origin_position_mm_xyz.y,
                    Z = data.origin_position_mm_xyz.z
                },
                CoordinateSystemRotation = new Position
                {
                    X = data.coordinate_system_rotation.x, Y = data.coordinate_system_rotation.y,
                    Z = data.coordinate_system_rotation.z,
                },
                FacialLandmarks = GenerateFacialLandmarks(ref data),
                RightEye = GenerateFacialLandmarksGroupData(tobii_facial_landmarks_groups_t.TOBII_FACIAL_LANDMARKS_GROUPS_RIGHT_EYE),
                LeftEye = GenerateFacialLandmarksGroupData(tobii_facial_landmarks_groups_t.TOBII_FACIAL_LANDMARKS_GROUPS_LEFT_EYE),
                RightEyebrow = GenerateFacialLandmarksGroupData(tobii_facial_landmarks_groups_t.TOBII_FACIAL_LANDMARKS_GROUPS_RIGHT_EYEBROW),
                LeftEyebrow = GenerateFacialLandmarksGroupData(tobii_facial_landmarks_groups_t.TOBII_FACIAL_LANDMARKS_GROUPS_LEFT_EYEBROW),
                Mouth = GenerateFacialLandmarksGroupData(tobii_facial_landmarks_groups_t.TOBII_FACIAL_LANDMARKS_GROUPS_MOUTH),
                Jaw = GenerateFacialLandmarksGroupData(tobii_facial_landmarks_groups_t.TOBII_FACIAL_LANDMARKS_GROUPS_JAW)
            };
        }

        private FacialLandmarksGroupData GenerateFacialLandmarksGroupData(tobii_facial_landmarks_groups_t groupId)
        {
            // A group missing from the kept table, including one whose is_defined was FALSE at
            // construction, is reported Invalid with StartIndex 0 and Length 0.
            if (!_facialLandmarksGroupsData.TryGetValue(groupId, out tobii_facial_landmarks_3d_group_t facialLandmarksGroup))
            {
                return new FacialLandmarksGroupData
                {
                    Validity = Validity.Invalid,
                    StartIndex = 0,
                    Length = 0
                };
            }

            return new FacialLandmarksGroupData
            {
                Validity = facialLandmarksGroup.is_defined == tobii_state_bool_t.TOBII_STATE_BOOL_TRUE
                    ? Validity.Valid
                    : Validity.Invalid,
                StartIndex = facialLandmarksGroup.start_index,
                Length = facialLandmarksGroup.length
            };
        }

        private FacialLandmarkData[] GenerateFacialLandmarks(ref tobii_facial_landmarks_3d_t data)
        {
            var facialLandmarks = new FacialLandmarkData[_size];
            // Reads the first _size entries of data.landmarks and of _definedLandmarks by the same
            // index, so both must hold at least _size items. A landmark is Valid only when the
            // sample marks it valid and its defined flag is TRUE. Its position is copied over
            // either way.
            for (int i = 0; i < _size; i++)
            {
                facialLandmarks[i] = new FacialLandmarkData
                {
                    Validity = data.landmarks[i].validity == tobii_validity_t.TOBII_VALIDITY_VALID && _definedLandmarks[i] == tobii_state_bool_t.TOBII_STATE_BOOL_TRUE
                        ? Validity.Valid
                        : Validity.Invalid,
                    PositionNormalised = new Position
                    {
                        X = data.landmarks[i].position_normalised_xyz.x,
                        Y = data.landmarks[i].position_normalised_xyz.y,
                        Z = data.landmarks[i].position_normalised_xyz.z
                    }
                };
            }

            return facialLandmarks;
        }
    }
}
