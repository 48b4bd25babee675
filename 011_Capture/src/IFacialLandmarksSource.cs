using Tobii.AvatarCommunication.FaceData;

/// <summary>
/// Implementations may return null from GetFacialLandmarksData and must tolerate calls from other
/// threads.
/// </summary>
public interface IFacialLandmarksSource
{
    /// <summary>
    /// Gets facial landmarks data.
    /// 
    /// This function is called from another thread, so it must be thread-safe.
    /// 
    /// The facial landmarks are in inches, in right handed coordinate system 
    /// with origin at camera, X axis to the right, Y axis up, and Z axis towards outside 
    /// of the camera.
    /// 
    /// By convention the landmarks look outward, so that face landmarks have nose point 
    /// towards the Z axis. You can use camera parameters to convert the landmarks to 
    /// world coordinates.      
    /// </summary>
    /// <returns>FacialLandmarksData, or null.</returns>
    FacialLandmarksData GetFacialLandmarksData();
    

    /// <summary>
    /// Activates the landmark source.
    /// </summary>
    void Activate();

    /// <summary>
    /// Deactivates the landmark source.
    /// </summary>
    void Deactivate();
}
