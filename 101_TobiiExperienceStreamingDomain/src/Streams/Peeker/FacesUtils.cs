/*
 * Decides whether the first face in a frame has changed identity between two frames, by looking up
 * each list's first face in the other list. A lookup returns the first face, in array order, that
 * passes at least two of three tests: X within 0.1, Y within 0.1, and area within 0.02.
 */
using System;
using System.Windows;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Rect = System.Windows.Rect;

namespace Tobii.Experience.Streaming.Domain.Streams.Peeker;
internal static class FacesUtils
{
    private const double _margin = 0.1;
    private const double _areaMargin = 0.02;

    public static bool HasFaceJumped(FaceData[] currentFaces, FaceData[] previousFaces)
    {
        if (currentFaces.Length < 1 || previousFaces.Length < 1)
        {
            return false;
        }

        // The check only goes on when at least one of the two first faces is close enough to be
        // NotPeeker.
        if(currentFaces[0].ToPeekerRole() != PeekerRole.NotPeeker && previousFaces[0].ToPeekerRole() != PeekerRole.NotPeeker)
        {
            return false;
        }

        var isIndex0FaceLost = GetClosestMatchingFaceIndex(currentFaces[0].ToRect(), previousFaces);
        if (isIndex0FaceLost == 0)
        {
            return false;
        }

        var isCurrentFaceListHasFaceHigherThen0 = GetClosestMatchingFaceIndex(previousFaces[0].ToRect(), currentFaces); ;

        // A jump is reported when current[0] is new (-1) and previous[0] has moved to a later
        // slot, or when current[0] came from a later slot and previous[0] is either gone or also
        // at a later slot.
        return isIndex0FaceLost == -1 && isCurrentFaceListHasFaceHigherThen0 > 0 ||
            isIndex0FaceLost > 0 &&
            isCurrentFaceListHasFaceHigherThen0 != 0;
    }

    private static int GetClosestMatchingFaceIndex(Rect rect, FaceData[] faces)
    {
        for (var i = 0; i < faces.Length; i++)
        {
            var face = faces[i];

            var numberOfMatches = 0;
            //check first the x and y differences
            if (Math.Abs(face.X - rect.X) < _margin)
            {
                numberOfMatches++;
            }

            if (Math.Abs(face.Y - rect.Y) < _margin)
            {
                numberOfMatches++;
            }

            //check the difference in area
            if (Math.Abs(face.Width * face.Height - rect.Width * rect.Height) < _areaMargin)
            {
                numberOfMatches++;
            }

            //if we match at least 2 of the 3 conditions then we found it so no need to check any further
            if (numberOfMatches >= 2)
            {
                return i;
            }
        }

        return -1;
    }
}
