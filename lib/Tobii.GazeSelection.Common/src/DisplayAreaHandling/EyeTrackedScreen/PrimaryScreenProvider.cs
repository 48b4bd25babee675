namespace Tobii.GazeSelection.Common.DisplayAreaHandling.EyeTrackedScreen
{
    using System;
    using ZalreRia.SharedComponents.DisplayAreaHandling;

    /// <summary>
    /// For sources that track the primary screen: the eye-tracked screen is always the primary one.
    /// </summary>
    public class PrimaryScreenProvider : IEyeTrackedScreenProvider
    {
        public event EventHandler<ScreenChangedEventArgs> EyeTrackedScreenChanged;

        public IScreen EyeTrackedScreen
        {
            get { return new ScreenWrapper(System.Windows.Forms.Screen.PrimaryScreen); }
        }

        public void Dispose()
        {
        }
    }
}
