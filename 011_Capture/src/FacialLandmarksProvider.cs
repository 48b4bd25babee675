/*
 * Each frame, takes the latest landmarks from one registered source and turns them into
 * AvatarAnimationData, optionally drawing debug markers for them. The first instance to wake
 * becomes Instance, and sources add themselves through RegisterFacialLandmarksSource. Update
 * selects the first registered source lazily and copies flags from the main camera's
 * AvatarCameraSettings. It then reads the source's data, feeds it to AvatarAnimationData and, when
 * recording, writes it to the file stream. The debug markers are built under a root object and are
 * destroyed again when debug drawing is turned off.
 */
using System;
using System.Collections.Generic;
using Tobii.AvatarCommunication.FaceData;
using UnityEngine;
using System.IO;

// [From TobiiAvatarSDK]
// Instances of this class will be updated to always contain the most up to date facial landmarks parsed from a source device.
// Possible sources:
//   - File recording
//   - Live stream
//
public class FacialLandmarksProvider : MonoBehaviour
{
    // Working Landmark list
    public AvatarAnimationData AvatarAnimationData { get; private set; } = new AvatarAnimationData();

    //Each Tuple item holds a specific IFacialLandmarksSource instance and its corresponding name
    private List<Tuple<IFacialLandmarksSource, string>> facialLandmarksSourceAndNames = new List<Tuple<IFacialLandmarksSource, string>>();

    //Holds an index (value) to the selected item in the <facialLandmarksSourceAndNames> list
    private int selectedFacialLandmarksSource = -1;

    private bool recordFaceData;
    public string recordingOutputFileName = "face_data.dat";
    private FileStream fileStream;

    /// <summary>
    /// Set in Awake; sources call RegisterFacialLandmarksSource on it.
    /// </summary>
    public static FacialLandmarksProvider Instance { private set; get; }

    public AvatarAnimationDataSettings AvatarAnimationDataSettings = new AvatarAnimationDataSettings();

    [Header("Debug drawing\n")]
    public bool ShowDebugLandmarks;
    public GameObject DebugLandmarksPrefab;
    private GameObject debugLandmarksOrigin;
    /// <summary>
    /// One array of marker objects per landmark group, with a slot for each point in that group.
    /// </summary>
    private Dictionary<FacialLandmarkGroupId, GameObject[]> debugLandmarks = new Dictionary<FacialLandmarkGroupId, GameObject[]>();
    public bool UseEyePositionLandmarks { get; private set; }
    public bool AverageEyePositionLandmarks { get; private set; }
    private AvatarCameraSettings settings;

    void Start()
    {
        // Settings stay null if the main camera has no AvatarCameraSettings; Update then uses the
        // fallback values given after each ?? there.
        Camera.main.TryGetComponent(out settings);
    }

    void Awake()
    {
        // A second provider destroys its own GameObject, so Instance keeps pointing at the first.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        // Releases the recording file if one was opened.
        fileStream?.Dispose();
    }

    void Update()
    {
        // While no source is registered, selecting index 0 does nothing and the index stays -1, so
        // this retries every frame until the first registration.
        if (selectedFacialLandmarksSource == -1) {
            SelectFacialLandmarksSource(0);
        }
        if (selectedFacialLandmarksSource < 0 || selectedFacialLandmarksSource >= facialLandmarksSourceAndNames.Count) {
            // The index is still unset when no source has registered yet, so the frame is
            // skipped.
            return;
        }

        ShowDebugLandmarks = settings?.ShowDebugLandmarks ?? false;
        // Landmarks measured in meters get a factor of 1000, otherwise 1; the debug drawing
        // mirrors this by dividing by 1000 when not in meters.
        AvatarAnimationDataSettings.UnitsScalingFactor = (settings?.DoLandmarksMeasureInMeters ?? false) ? 1000F : 1;
        UseEyePositionLandmarks = settings?.UseEyePositionLandmarks ?? true;
        AverageEyePositionLandmarks = settings?.AverageEyePositionLandmarks ?? true;
        AvatarAnimationDataSettings.NeutralExpressionOnInvalidLandmarks = settings?.NeutralExpression ?? false;

        var facialLandmarksData = facialLandmarksSourceAndNames[selectedFacialLandmarksSource].Item1.GetFacialLandmarksData();

        if (facialLandmarksData != null)
        {
            // Quality is zeroed before the update below, so AvatarAnimationData sees every point
            // at zero quality.
            if (settings?.InvalidateAllLandmarks ?? false)
            {
                foreach (var point in facialLandmarksData.Points.Values)
                {
                    point.Quality = 0.0f;
                }
            }

            AvatarAnimationData.UpdateFromRawFacialLandmarks(facialLandmarksData, AvatarAnimationDataSettings);

            // Only non-null data is recorded, after it has been applied to the animation data.
            if (recordFaceData && fileStream != null)
            {
                facialLandmarksData.WriteTo(fileStream);
            }
        }

        // Runs even when the source gave no data, and draws from the last valid
        // AvatarAnimationData.
        ShowDebug3DFeaturePoints();
    }

    public void RegisterFacialLandmarksSource(IFacialLandmarksSource source, string name)
    {
        facialLandmarksSourceAndNames.Add(Tuple.Create(source, name));
    }

    private void SelectFacialLandmarksSource(int newSourceIndex)
    {
        // Out-of-range indices are ignored; otherwise the current source is deactivated before the
        // new one is activated.
        if (0 <= newSourceIndex && newSourceIndex < facialLandmarksSourceAndNames.Count)
        {
            // Deactivate current
            if (0 <= selectedFacialLandmarksSource && selectedFacialLandmarksSource < facialLandmarksSourceAndNames.Count)
            {
                facialLandmarksSourceAndNames[selectedFacialLandmarksSource].Item1?.Deactivate();
            }

            // Activate new
            facialLandmarksSourceAndNames[newSourceIndex].Item1.Activate();
            selectedFacialLandmarksSource = newSourceIndex;
        }
    }

    private void ShowDebug3DFeaturePoints()
    {

        // When drawing is off, the markers are destroyed each frame; once they are gone this only
        // loops over an empty dictionary.
        if (ShowDebugLandmarks)
        {
            if (AvatarAnimationData.IsValid)
            {
                // Markers must exist for every group before the loop below indexes debugLandmarks
                // by group Id.
                UpdateDebugLandmarkObjects();

                Vector3 headWorldPosition = AvatarAnimator.Instance?.GetAvatarHeadWorldPosition() ?? Vector3.zero;
                Quaternion headWorldRotation = AvatarAnimator.Instance?.GetAvatarHeadWorldRotation() ?? Quaternion.identity;

                // With no AvatarAnimator, position and rotation fall back to zero and identity,
                // which selects the else branch; a head exactly at the origin with no rotation
                // does too.
                if (headWorldPosition != Vector3.zero || headWorldRotation != Quaternion.identity)
                {
                    Vector3 posOffsetToMatchCenterOfWorldFacePosition = new Vector3(0.0f, 0.0786f, 0.0713f);

                    // The fixed offset is rotated by the head rotation, so it stays attached to
                    // the head as it turns.
                    debugLandmarksOrigin.transform.position = headWorldPosition + (headWorldRotation * posOffsetToMatchCenterOfWorldFacePosition);
                    debugLandmarksOrigin.transform.rotation = headWorldRotation;
                }
                else
                {
                    Quaternion rotateCoordinateSpace180DegreesAroundY = Quaternion.Euler(0.0f, 180.0f, 0.0f);
                    // Without an avatar head, the raw head pose is rotated 180 degrees around Y
                    // before being applied to the marker root.
                    debugLandmarksOrigin.transform.position = rotateCoordinateSpace180DegreesAroundY * AvatarAnimationData.HeadPosition.Position;
                    debugLandmarksOrigin.transform.rotation = rotateCoordinateSpace180DegreesAroundY * AvatarAnimationData.HeadPosition.Rotation;
                }

                foreach (var featureGroup in AvatarAnimationData.FacialLandmarks.Values)
                {
                    // Array lengths match the point counts because UpdateDebugLandmarkObjects
                    // reallocates any group whose count changed.
                    var debugLandmarkObjects = debugLandmarks[featureGroup.Id];

                    for (int i = 0; i < featureGroup.Points.Length; i++)
                    {
                        var featurePoint = featureGroup.Points[i];
                        var debugPoint = debugLandmarkObjects[i];
                        if (settings?.DoLandmarksMeasureInMeters ?? false)
                        {
                            debugPoint.transform.localPosition = featurePoint.PositionInFaceSpace;
                        }
                        else
                        {
                            // Values that are not in meters are divided by 1000; a point at 50 on
                            // an axis is drawn at 0.05 local units from the root.
                            debugPoint.transform.localPosition = featurePoint.PositionInFaceSpace / 1000f;
                        }
                        // Valid points are drawn green and invalid ones red, both at half opacity.
                        var color = featurePoint.IsValid ? Color.green : Color.red;
                        color.a = 0.5f;
                        debugPoint.GetComponent<Renderer>().material.color = color;
                    }
                }
            }
        }
        else
        {
            DestroyDebug3DFeaturePoints();
        }
    }

    private void UpdateDebugLandmarkObjects()
    {
        // The root is created on first use and again after DestroyDebug3DFeaturePoints has cleared
        // it.
        if (debugLandmarksOrigin == null)
        {
            debugLandmarksOrigin = new GameObject("DebugLandmarks");
        }

        foreach (var featureGroup in AvatarAnimationData.FacialLandmarks.Values)
        {
            GameObject[] g;
            // A new array is allocated when a group is first seen or its point count differs from
            // the stored array.
            if (!debugLandmarks.TryGetValue(featureGroup.Id, out g))
            {
                g = new GameObject[featureGroup.Points.Length];
                debugLandmarks.Add(featureGroup.Id, g);
            }
            else if (g.Length != featureGroup.Points.Length)
            {
                g = new GameObject[featureGroup.Points.Length];
                debugLandmarks[featureGroup.Id] = g;
            }

            for (int i = 0; i < g.Length; i++)
            {
                // Only empty slots get a new marker, so the existing markers are reused on later
                // frames.
                if (g[i] == null)
                {
                    var instance = Instantiate(DebugLandmarksPrefab);
                    g[i] = instance;
                    // The name holds the group Id and the point index, cast to FacialLandmarkId.
                    instance.name = $"{featureGroup.Id}, {i}={(FacialLandmarkId)i}";
                    instance.transform.parent = debugLandmarksOrigin.transform;
                    // Markers are parented to the root so the root's pose moves them, and their
                    // scale is set to 0.004 on each axis.
                    instance.transform.localScale = new Vector3(0.004f, 0.004f, 0.004f);
                }
            }
        }
    }

    private void DestroyDebug3DFeaturePoints()
    {
        if (debugLandmarksOrigin != null)
        {
            Destroy(debugLandmarksOrigin);
            debugLandmarksOrigin = null;
        }

        foreach (var featureGroup in debugLandmarks.Values)
        {
            foreach (var featurePoint in featureGroup)
            {
                Destroy(featurePoint);
            }
        }

        // A fresh dictionary makes the next enable build all markers from scratch.
        debugLandmarks = new Dictionary<FacialLandmarkGroupId, GameObject[]>();
    }
}
