using UnityEngine;
using Tobii.AvatarCommunication.FaceData;

/// <summary>
/// This class implements the IFacialLandmarksSource interface as a stubbed-out
/// integration for landmark data from a live tracker.
/// </summary>
public class TrackerFacialLandmarksSource : MonoBehaviour, IFacialLandmarksSource
{
    /// <summary>
    /// Destroyed right away, so it never registers as a source.
    /// </summary>
    void Awake()
    {
        // This stubbed-out class implementation is destroyed on Awake.
        Destroy(gameObject);
    }

    // GetFacialLandmarksData is called via the IFacialLandmarksSource interface; the stub returns no landmarks.
    public FacialLandmarksData GetFacialLandmarksData()
    {
        // Null makes the provider skip the update for that frame.
        return null;
    }

    // Activate is called by FacialLandmarksProvider to indicated this landmark source is selected.
    public void Activate()
    {
    }

    public void Deactivate()
    {
    }
}
