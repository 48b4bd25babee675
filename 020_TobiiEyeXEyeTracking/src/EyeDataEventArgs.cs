using System;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Carries one gaze sample of both eyes after conversion.
    /// </summary>
    public sealed class EyeDataEventArgs : EventArgs
    {
        public EyeDataEventArgs(EyeInfoData eyeInfoData)
        {
            EyeData = eyeInfoData;
        }

        public EyeInfoData EyeData { get; }
    }
}
