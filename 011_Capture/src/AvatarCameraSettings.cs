using System.Collections;
using UnityEngine;
using Tobii.AvatarCommunication;


/// <summary>
/// Class for passing startup settings and setting run-time settings.
/// </summary>
public class AvatarCameraSettings : MonoBehaviour
{
    /// <summary>
    /// Are the landmarks expected in meters (true), or normalized coordinates with {-1,1} 
    /// range around the origin (false).
    /// </summary>
    public bool DoLandmarksMeasureInMeters = false;

    /// <summary>
    /// True if debug landmarks should be shown (if there are any debug landmarks built into
    /// the avatar rig).
    /// </summary>
    public bool ShowDebugLandmarks = false;

    /// <summary>
    /// True if the eye positions in the landmarks should be used instead of the estimated gaze direcion
    /// which is determined by the landmark points.
    /// </summary>
    public bool UseEyePositionLandmarks = true;

    /// <summary>
    /// True if the eye positions in the landmarks should be averaged over the last 10 values that have
    /// been passed in terms of landmarks. This is also true in case eye position landmarks are not used,
    /// but instead the gaze direction is estimated by using the landmark points.
    /// </summary>
    public bool AverageEyePositionLandmarks = true;

    /// <summary>
    /// True if all landmarks should be invalidated. This is useful for generating a neutral pose avatar
    /// for texture baking.
    /// </summary>
    public bool InvalidateAllLandmarks = false;

    /// <summary>
    /// True to invalidate the landmarks that are used to control the expression of the avatar. The 
    /// landmarks used to calculate the under-eye bag texture are not invalidated.
    /// 
    /// Please note that in case the gaze landmarks are in use, they are not invalidated in this case.
    /// </summary>
    public bool NeutralExpression = false;


    /// <summary>
    /// These strings are the PlayerPrefs keys; renaming one makes the stored value unreachable, and
    /// the next read seeds a new key from the inspector value.
    /// </summary>
    private const string LandmarkMeasureKey = "Avatar.DoLandmarksMeasureInMeters";
    private const string DebugLandmarksVisibilityKey = "Avatar.ShowDebugLandmarks";
    private const string UseEyePositionLandmarksKey = "Avatar.UseEyePositionLandmarks";
    private const string InvalidateAllLandmarksKey = "Avatar.InvalidateAllLandmarks";
    private const string NeutralExpressionKey = "Avatar.NeutralExpression";
    private const string AverageEyePositionLandMarksKey = "Avatar.AverageEyePositionLandmarks";

    private static bool HasPref(string key) => PlayerPrefs.HasKey(key);
    /// <summary>
    /// A missing key reads as false, so ReadSettings must seed every key before reading it.
    /// </summary>
    private static bool ReadPref(string key) => PlayerPrefs.GetInt(key, 0) != 0;
    private static void WritePref(string key, bool value)
    {
        // Stored as an int, 1 for true and 0 for false; any nonzero int reads back as true.
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        // Save is called on every write, so each settings change is flushed straight away.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Get setting.
    /// </summary>
    /// <param name="settingKey">Key of the setting.</param>
    /// <returns>Value of the setting.</returns>
    public static bool GetSetting(string settingKey)
    {
        return ReadPref(settingKey);
    }

    /// <summary>
    /// Starts listening to setting changes and periodically updates settings with current values.
    /// Called automatically at startup.
    /// </summary>
    void Start()
    {
        StartCoroutine(PeriodicallyUpdateSettings());

        // This subscription is removed again in OnDestroy, so the handler never outlives the
        // component.
        ExternalCommunicationHandler.Instance.AvatarCameraSettingSet += AvatarCameraSettingSet;
    }

    void OnDestroy()
    {
        ExternalCommunicationHandler.Instance.AvatarCameraSettingSet -= AvatarCameraSettingSet;
    }

    /// <summary>
    /// Called when a setting changes through the external command.
    /// </summary>
    /// <param name="sender">Unused sender (assume null).</param>
    /// <param name="settingsChange">Key and value of the setting.</param>
    private void AvatarCameraSettingSet(object sender, (string Key, bool Value) settingsChange)
    {
        // Only keys that already exist in PlayerPrefs are written, so an unknown key from outside
        // creates nothing. All fields are re-read either way.
        if (HasPref(settingsChange.Key))
        {
            WritePref(settingsChange.Key, settingsChange.Value);
        }

        ReadSettings();
    }

    /// <summary>
    /// Periodically updates settings. Note that it is likely that PlayerPrefs.Get will end up 
    /// doing I/O on the main thread, which could cause micro-stuttering. Therefore the check is
    /// not done each frame but periodically.
    /// </summary>
    /// <returns>Coroutine.</returns>
    private IEnumerator PeriodicallyUpdateSettings()
    {
        // Runs for the component's whole lifetime, re-reading every 10 seconds so changes made to
        // PlayerPrefs elsewhere reach the fields.
        while (true)
        {
            ReadSettings();

            yield return new WaitForSeconds(10);
        }
    }

    /// <summary>
    /// Actually reads settings from PlayerPrefs.
    /// </summary>
    private void ReadSettings()
    {
        // On first run each key is seeded from the inspector value. After that the stored value
        // wins over whatever the inspector says.
        if (!HasPref(LandmarkMeasureKey))
        {
            WritePref(LandmarkMeasureKey, DoLandmarksMeasureInMeters);
        }

        if (!HasPref(DebugLandmarksVisibilityKey))
        {
            WritePref(DebugLandmarksVisibilityKey, ShowDebugLandmarks);
        }

        if (!HasPref(UseEyePositionLandmarksKey))
        {
            WritePref(UseEyePositionLandmarksKey, UseEyePositionLandmarks);
        }

        if (!HasPref(InvalidateAllLandmarksKey))
        {
            WritePref(InvalidateAllLandmarksKey, InvalidateAllLandmarks);
        }

        if (!HasPref(NeutralExpressionKey))
        {
            WritePref(NeutralExpressionKey, NeutralExpression);
        }

        if (!HasPref(AverageEyePositionLandMarksKey))
        {
            WritePref(AverageEyePositionLandMarksKey, AverageEyePositionLandmarks);
        }

        // Stored values overwrite the public fields, so a field changed at run time is reset
        // within 10 seconds unless its pref was changed too.
        DoLandmarksMeasureInMeters = ReadPref(LandmarkMeasureKey);
        ShowDebugLandmarks = ReadPref(DebugLandmarksVisibilityKey);
        UseEyePositionLandmarks = ReadPref(UseEyePositionLandmarksKey);
        InvalidateAllLandmarks = ReadPref(InvalidateAllLandmarksKey);
        NeutralExpression = ReadPref(NeutralExpressionKey);
        AverageEyePositionLandmarks = ReadPref(AverageEyePositionLandMarksKey);
    }
}
