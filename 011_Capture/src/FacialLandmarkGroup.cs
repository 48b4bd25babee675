/*
 * Holds one landmark group's points by id. Lookup by landmark id casts the id to an array index
 * and returns null instead of throwing when the index lies outside the array.
 */
using Tobii.AvatarCommunication.FaceData;

/// <summary>
/// Represents a group of landmarks from the Input-Stream.
/// </summary>
internal class FacialLandmarkGroup
{
    public FacialLandmarkGroupId Id { get; private set; }
    public FacialLandmark[] Points {get; private set;}

    public FacialLandmarkGroup(FacialLandmarkGroupId id, FacialLandmark[] points)
    {
        Id = id;
        Points = points;
    }

    public FacialLandmark Get(FacialLandmarkId index)
    {
        return Get((int)index);
    }

    public FacialLandmark Get(int index)
    {
        if(index < 0 || index >= Points.Length)
        {
            return null;
        }

        return Points[index];
    }
}
