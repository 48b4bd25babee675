/*
 * Contract for checking whether a newer firmware package exists and running an upgrade that
 * reports progress states to a callback.
 */
using System;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public interface IFirmwareUpgradeRunner<out TResult, out TState>
    {
        bool CheckUpgradeAvailable(string platformType, string currentFirmwareVersion, out string latestFirmwareVersion, out string latestFirmwarePath);
        TResult Upgrade(string trackerUri, string firmwarePackagePath, Action<TState> upgradeStateChanged);
    }
}
