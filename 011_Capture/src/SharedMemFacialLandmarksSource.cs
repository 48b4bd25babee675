using Tobii.AvatarCommunication.FaceData;
using UnityEngine;

/// <summary>
/// This class implements the IFacialLandmarksSource interface and is used by the
/// FacialLandmarksProvider to receive landmark data through shared memory.
/// </summary>
public class SharedMemFacialLandmarksSource : MonoBehaviour, IFacialLandmarksSource
{
    // GetFacialLandmarksData is called via the IFacialLandmarksSource interface and returns the current
    // landmarks received through the ExternalCommunicationHandler, converted from legacy ids.
    public FacialLandmarksData GetFacialLandmarksData()
    {
        // Null when the handler is missing or has no data; the converter passes null through, and
        // the provider then skips the frame.
        return FacialLandmarksLegacyIdConverter.ConvertFromLegacyIds(ExternalCommunicationHandler.Instance?.FaceData);
    }

    // Activate is called by FacialLandmarksProvider to indicated this landmark source is selected.
    public void Activate()
    {
        enabled = true;

        if (ExternalCommunicationHandler.Instance != null)
        {
            ExternalCommunicationHandler.Instance.enabled = true;
        }
    }

    public void Deactivate()
    {
        // Only disables the handler instead of destroying it, so a later Activate can resume
        // reading.
        enabled = false;

        // Deactivating the ExternalCommunicationHandler here will stop the SharedMem reader to save resources when
        // the shared mem interface is inactive (but don't destroy it in case it is activated again).
        if (ExternalCommunicationHandler.Instance != null)
        {
            ExternalCommunicationHandler.Instance.enabled = false;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Requires the provider's Awake to have set Instance already; it stays disabled until
        // selected.
        FacialLandmarksProvider.Instance.RegisterFacialLandmarksSource(this, "Shared Mem");
        enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
