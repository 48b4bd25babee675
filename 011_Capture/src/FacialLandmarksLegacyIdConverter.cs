/*
 * Renumbers facial landmark points between legacy group/index pairs and current ones, using one
 * fixed table of 35 pairs and its inverse. Both public extension methods pass the matching table
 * to Convert. Convert copies the points out, clears the input's Points dictionary and rewrites
 * each point's group, index and Id in place. It then wraps the same point objects in a new
 * FacialLandmarksData that keeps the input's AU, rotation, position and eye direction. Points
 * found in neither side of the table keep their ids.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.AvatarCommunication.FaceData;

public static class FacialLandmarksLegacyIdConverter
{
    /// <summary>
    /// Dictionary key type: struct default equality compares the Group and Index values, so two
    /// separately built pairs with equal numbers find the same entry.
    /// </summary>
    private struct GroupAndIndex
    {
        public GroupAndIndex(int group, int index)
        {
            Group = group;
            Index = index;
        }

        public int Group { get; private set; }
        public int Index { get; private set; }
    }

    /// <summary>
    /// Keys are legacy pairs and values are current pairs; for example, legacy (3,12) becomes (0,0)
    /// and legacy (15,15) becomes (5,2).
    /// </summary>
    private static readonly Dictionary<GroupAndIndex, GroupAndIndex> FromLegacyGroupAndIndex = new Dictionary<GroupAndIndex, GroupAndIndex>
    {
        { new GroupAndIndex(3, 12), new GroupAndIndex(0, 0) },
        { new GroupAndIndex(3, 8), new GroupAndIndex(0, 1) },
        { new GroupAndIndex(3, 2), new GroupAndIndex(0, 2) },
        { new GroupAndIndex(3, 4), new GroupAndIndex(0, 3) },
        { new GroupAndIndex(3, 6), new GroupAndIndex(0, 4) },
        { new GroupAndIndex(3, 14), new GroupAndIndex(0, 5) },
        { new GroupAndIndex(3, 10), new GroupAndIndex(0, 6) },
        { new GroupAndIndex(3, 11), new GroupAndIndex(1, 0) },
        { new GroupAndIndex(3, 7), new GroupAndIndex(1, 1) },
        { new GroupAndIndex(3, 1), new GroupAndIndex(1, 2) },
        { new GroupAndIndex(3, 3), new GroupAndIndex(1, 3) },
        { new GroupAndIndex(3, 5), new GroupAndIndex(1, 4) },
        { new GroupAndIndex(3, 13), new GroupAndIndex(1, 5) },
        { new GroupAndIndex(3, 9), new GroupAndIndex(1, 6) },
        { new GroupAndIndex(4, 1), new GroupAndIndex(2, 0) },
        { new GroupAndIndex(4, 5), new GroupAndIndex(2, 1) },
        { new GroupAndIndex(4, 3), new GroupAndIndex(2, 2) },
        { new GroupAndIndex(4, 6), new GroupAndIndex(3, 0) },
        { new GroupAndIndex(4, 2), new GroupAndIndex(3, 1) },
        { new GroupAndIndex(4, 4), new GroupAndIndex(3, 2) },
        { new GroupAndIndex(8, 3), new GroupAndIndex(4, 0) },
        { new GroupAndIndex(8, 4), new GroupAndIndex(4, 1) },
        { new GroupAndIndex(8, 5), new GroupAndIndex(4, 2) },
        { new GroupAndIndex(8, 6), new GroupAndIndex(4, 3) },
        { new GroupAndIndex(8, 7), new GroupAndIndex(4, 4) },
        { new GroupAndIndex(8, 8), new GroupAndIndex(4, 5) },
        { new GroupAndIndex(8, 2), new GroupAndIndex(4, 6) },
        { new GroupAndIndex(8, 1), new GroupAndIndex(4, 7) },
        { new GroupAndIndex(8, 9), new GroupAndIndex(4, 8) },
        { new GroupAndIndex(8, 10), new GroupAndIndex(4, 9) },
        { new GroupAndIndex(2, 2), new GroupAndIndex(4, 10) },
        { new GroupAndIndex(2, 3), new GroupAndIndex(4, 11) },
        { new GroupAndIndex(15, 17), new GroupAndIndex(5, 0) },
        { new GroupAndIndex(15, 16), new GroupAndIndex(5, 1) },
        { new GroupAndIndex(15, 15), new GroupAndIndex(5, 2) }
    };

    /// <summary>
    /// The inverse table; the keys and values above are each distinct, so inverting cannot hit a
    /// duplicate key. It must be declared after FromLegacyGroupAndIndex because static initializers
    /// run in textual order.
    /// </summary>
    private static readonly Dictionary<GroupAndIndex, GroupAndIndex> ToLegacyGroupAndIndex = FromLegacyGroupAndIndex.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

    public static FacialLandmarksData ConvertFromLegacyIds(this FacialLandmarksData facialLandmarksData)
    {
        // A null input gives null back without touching the table.
        if (facialLandmarksData == null)
            return null;
        return Convert(facialLandmarksData, FromLegacyGroupAndIndex);
    }

    public static FacialLandmarksData ConvertToLegacyIds(this FacialLandmarksData facialLandmarksData)
    {
        return Convert(facialLandmarksData, ToLegacyGroupAndIndex);
    }

    private static FacialLandmarksData Convert(this FacialLandmarksData facialLandmarksData, Dictionary<GroupAndIndex, GroupAndIndex> dict)
    {
        // The values are copied to an array first, because the dictionary is cleared next and the
        // loop needs the points after that.
        FacialLandmarkPoint[] pointsArray = facialLandmarksData.Points.Values.ToArray();
        facialLandmarksData.Points.Clear();

        foreach (var point in pointsArray)
        {
            var inputGroupAndIndex = new GroupAndIndex(point.GroupNumber, point.GroupIndex);
            GroupAndIndex outputLegacyGroupAndIndex = new GroupAndIndex();

            // If the pair is not a key, a pair that already appears as a target is shifted by 99
            // in both parts; with the forward table, (0,0) becomes (99,99).
            if (!dict.TryGetValue(inputGroupAndIndex, out outputLegacyGroupAndIndex))
            {
                if (!dict.ContainsValue(inputGroupAndIndex))
                {
                    // A pair that is neither a key nor a target is skipped, but the point stays in
                    // pointsArray with its old ids.
                    continue;
                }
                else
                {
                    outputLegacyGroupAndIndex = new GroupAndIndex(inputGroupAndIndex.Group + 99, inputGroupAndIndex.Index + 99);
                }
            }

            // A temporary point is built from the new pair only to get the Id its constructor
            // produces, which is then copied onto the existing point with the group and index.
            var outputPoint = new FacialLandmarkPoint(outputLegacyGroupAndIndex.Group, outputLegacyGroupAndIndex.Index);
            point.GroupNumber = outputPoint.GroupNumber;
            point.GroupIndex = outputPoint.GroupIndex;
            point.Id = outputPoint.Id;
        }

        // The returned object is built from the rewritten array, while the input's Points
        // dictionary is left empty.
        return new FacialLandmarksData(facialLandmarksData.AU, facialLandmarksData.rot, facialLandmarksData.pos, facialLandmarksData.eyeDir, pointsArray);
    }
}
