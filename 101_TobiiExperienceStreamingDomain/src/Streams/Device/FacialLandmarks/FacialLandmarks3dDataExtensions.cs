using System.Collections.Generic;
using Tobii.AvatarCommunication.FaceData;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks
{
    public static class FacialLandmarks3dDataExtensions
    {
        /// <summary>
        /// The face data the avatar host takes: the face's origin and rotation, and every landmark
        /// of the six facial features as a point of group 1 (right eye) to 6 (jaw), numbered from 1
        /// within its group, defined and detected when the landmark is valid.
        /// </summary>
        public static Tobii.AvatarCommunication.FaceData.FacialLandmarksData ToAvatarCommunication(this FacialLandmarks3dData data)
        {
            var points = new List<FacialLandmarkPoint>();
            var groups = new[] { data.RightEye, data.LeftEye, data.RightEyebrow, data.LeftEyebrow, data.Mouth, data.Jaw };
            for (var group = 0; group < groups.Length; group++)
            {
                if (groups[group].Validity != Validity.Valid)
                {
                    continue;
                }
                for (var i = 0; i < groups[group].Length; i++)
                {
                    var landmark = data.FacialLandmarks[groups[group].StartIndex + i];
                    var valid = landmark.Validity == Validity.Valid ? 1 : 0;
                    points.Add(new FacialLandmarkPoint(group + 1, i + 1,
                        landmark.PositionNormalised.X, landmark.PositionNormalised.Y, landmark.PositionNormalised.Z,
                        valid, valid, valid));
                }
            }

            var rotation = data.CoordinateSystemRotation;
            var origin = data.OriginPosition;
            return new Tobii.AvatarCommunication.FaceData.FacialLandmarksData(new float[23], new[] { rotation.X, rotation.Y, rotation.Z },
                new[] { origin.X, origin.Y, origin.Z }, new float[2], points.ToArray());
        }
    }
}
