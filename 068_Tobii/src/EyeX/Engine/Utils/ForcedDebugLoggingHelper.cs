/*
 * Sets the global logging level from the per-user registry value ForceDebugMode under
 * SOFTWARE\Tobii_debug. Start runs the check once; Stop does nothing.
 */
using System;
using Microsoft.Win32;
using Tobii.EyeX.Common.Ioc;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Engine.Utils
{
  public class ForcedDebugLoggingHelper
  {
    // ReSharper disable once InconsistentNaming
    private const RegistryHive TobiiDebugHive = RegistryHive.CurrentUser;
    // ReSharper disable once InconsistentNaming
    private const string TobiiDebugKey = @"SOFTWARE\Tobii_debug";
    private const string ForceDebugModeValue = "ForceDebugMode";

    public void Start()
    {
      CheckRegistryKeyAndSetLogLevel();
    }

    public void Stop()
    {
    }

    private void CheckRegistryKeyAndSetLogLevel()
    {
      // Opens the same hive as TobiiDebugHive; the using block disposes the helper after the value
      // has been read.
      using (RegistryHelper registryHelper = new RegistryHelper(Microsoft.Win32.RegistryHive.CurrentUser, TobiiDebugKey))
      {
        bool isDebugModeForced;
        string keyValue = registryHelper.ReadKey(ForceDebugModeValue);
        // A missing or blank value selects INFO, so each start resets the level when the value is
        // absent.
        if (String.IsNullOrWhiteSpace(keyValue))
        {
          isDebugModeForced = false;
        }
        else if (!bool.TryParse(keyValue, out isDebugModeForced))
        {
          this.LogInfo($"Failed to parse log level key '{keyValue}'");
          return;
        }

        if (isDebugModeForced)
        {
          LoggingService.SetLoggingLevelDebug();
          // The INFO entry is visible at either level, while the DEBUG entry only appears when
          // debug logging is active.
          this.LogInfo("Logging level force changed to DEBUG");
          this.LogDebug("Logging level force changed to DEBUG");
        }
        else
        {
          LoggingService.SetLoggingLevelInfo();
          this.LogInfo("Logging level force changed to INFO");
          this.LogDebug("Logging level force changed to INFO");
        }
      }
    }
  }
}
