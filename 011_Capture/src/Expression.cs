/*
 * Base class for every facial expression value. A subclass supplies its smoothing and a raw value
 * computed from landmarks. This class filters that value, tracks how long no value has been
 * available, and applies the head-pitch attenuation when the value is read.
 * UpdateFromAnimationData copies settings into fields before calling the subclass, so
 * SettingUnitsScalingFactor is current inside UpdateFromAnimationDataInternal.
 */
using Tobii.AvatarCommunication.FaceData;

internal abstract class Expression 
{
    float timeWithoutValue = 0f;

    SmoothFloat _valueFiltered;

    /// <summary>
    /// Attenuation is applied on read rather than stored in the filter, so a new scale changes the
    /// output at once without disturbing the smoothed value.
    /// </summary>
    public float ValueNorm { get { return _valueFiltered * _attenuationScaling; } }
    public float Smoothing { get { return _valueFiltered.Smoothing; } set { _valueFiltered.Smoothing = value; } }

    private float _attenuationScaling = 1f;
    protected float SettingUnitsScalingFactor = 1f;

    protected abstract float GetSmoothing(AvatarAnimationDataSettings settings);
    protected abstract float? UpdateFromAnimationDataInternal(AvatarAnimationDataSettings settings, AvatarAnimationData data);
  

    public void UpdateFromAnimationData(AvatarAnimationDataSettings settings, AvatarAnimationData data)
    {
        // Reset from settings on every call, which also undoes any ramped smoothing set by
        // UpdateNoValue.
        Smoothing = GetSmoothing(settings);
        SettingUnitsScalingFactor = settings.UnitsScalingFactor;
        _attenuationScaling = settings.AttenuationScaling;

        var value = UpdateFromAnimationDataInternal(settings, data);
        if (value != null)
        {
            UpdateValue(value.Value);
        }
        else if (settings.NeutralExpressionOnInvalidLandmarks)
        {
            UpdateNoValue();
        }
    }

    private void UpdateValue(float newValue)
    {
        _valueFiltered.Update(newValue);
        // Any valid sample restarts the no-value timer.
        timeWithoutValue = 0f;
    }

    private void UpdateNoValue()
    {
        timeWithoutValue += UnityEngine.Time.deltaTime;
        if (timeWithoutValue < 0.1f)
        {
            return;
        }
        // After 0.1 s without a value, the filter is pulled toward zero while Smoothing ramps from
        // 6 down to 2 over the next second. For example, 0.6 s without a value gives 6 - 4 * 0.5 =
        // 4.
        float timeSinceNoValueStarted = timeWithoutValue - 0.1f;
        if (timeSinceNoValueStarted < 1)
        {
            Smoothing = 6 - 4 * timeSinceNoValueStarted;
        }
        else
        {
            Smoothing = 2;
        }
        _valueFiltered.Update(0);
    }
}
