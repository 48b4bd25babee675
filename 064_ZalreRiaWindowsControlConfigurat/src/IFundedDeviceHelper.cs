/*
 * Interface for checking whether the device is a funded eye-mobile device; implementations are
 * disposable.
 */
using System;

namespace ZalreRia.WindowsControl.ConfigurationGuide
{
    public interface IFundedDeviceHelper : IDisposable
    {
        bool IsFundedEyeMobileDevice();
    }
}
