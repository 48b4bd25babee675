using Tobii.AvatarCommunication.FaceData;
using UnityEngine;

/// <summary>
/// This class implements the IFacialLandmarksSource interface as a stub for
/// landmark data from a file recording. It returns empty landmark data.
/// </summary>
public class FileRecordingFacialLandmarksSource : MonoBehaviour, IFacialLandmarksSource
{
    public FacialLandmarksData GetFacialLandmarksData()
    {
        // Always returns an empty data object, never null, so the provider runs an update with no
        // points.
        return new FacialLandmarksData();
    }

    public void Activate()
    {
    }

    public void Deactivate()
    {
    }
}
