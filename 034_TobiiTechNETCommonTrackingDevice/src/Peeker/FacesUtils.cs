/*
 * Decides whether the leading face has changed identity between two frames, matching faces by
 * position and area rather than by any ID.
 */
using System;
using System.Windows;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;

namespace Tobii.Tech.NETCommon.TrackingDevice.Peeker
{
    internal static class FacesUtils
    {
        public static bool HasFaceJumped(FaceData[] currentFaces, FaceData[] previousFaces)
        {
            if (currentFaces.Length < 1 || previousFaces.Length < 1)
            {
                return false;
            }

            var currentUserRole = currentFaces[0].ToPeekerRole();
            var previousUserRole = previousFaces[0].ToPeekerRole();

            // If neither frame's first face is classed NotPeeker, no jump is reported.
            if (currentUserRole != PeekerRole.NotPeeker &&
                previousUserRole != PeekerRole.NotPeeker)
            {
                return false;
            }

            var currentMatchingFaceIndex = GetClosestMatchingFaceIndex(currentFaces[0].ToRect(), previousFaces);

            // Index 0 means the current first face was also first before, so nothing moved.
            if (currentMatchingFaceIndex == 0)
            {
                return false;
            }

            var previousMatchingFaceIndex = GetClosestMatchingFaceIndex(previousFaces[0].ToRect(), currentFaces);

            // True when the first faces differ and one came from a later slot; for example,
            // current first found at index 2 before and previous first gone (-1) gives true.
            return (currentMatchingFaceIndex == -1 && previousMatchingFaceIndex > 0) ||
                   (currentMatchingFaceIndex > 0 && previousMatchingFaceIndex != 0);
        }

        /// <summary>
        /// Returns the first index whose face agrees with the rect on at least two of X within 0.1,
        /// Y within 0.1 and area within 0.02, or -1.
        /// </summary>
        private static int GetClosestMatchingFaceIndex(Rect rect, FaceData[] faces)
        {
            for (var index = 0; index < faces.Length; index++)
            {
                var currentFace = faces[index];
                var matchCount = 0;
                if (Math.Abs(currentFace.X - rect.X) < 0.1)
                {
                    matchCount++;
                }

                if (Math.Abs(currentFace.Y - rect.Y) < 0.1)
                {
                    matchCount++;
                }

                if (Math.Abs((currentFace.Width * currentFace.Height) - (rect.Width * rect.Height)) < 0.02)
                {
                    matchCount++;
                }

                if (matchCount >= 2)
                {
                    return index;
                }
            }

            return -1;
        }
    }
}
