/*
 * Groups one subscription-counting IStreamInfo for each of seven stream kinds, and converts to a
 * property bag.
 */
namespace Tobii.EyeX.EyeTracking
{
    public interface IDeviceStreamStateInfo : Common.PropertyBag.IPropertyBagConvertible
    {
        IStreamInfo Gaze { get; }
        IStreamInfo Presence { get; }
        IStreamInfo HeadPose { get; }
        IStreamInfo LowFreqHeadPosition { get; }
        IStreamInfo LowFreqHeadRotation { get; }
        IStreamInfo FaceId { get; }
        IStreamInfo MultipleFaces { get; }
    }
}
