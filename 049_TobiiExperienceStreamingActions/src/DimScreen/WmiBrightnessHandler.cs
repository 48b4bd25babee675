/*
 * Adapts the static WMI brightness calls to the handler interface, turning each result code into a
 * log entry instead of an exception.
 */
using System;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
    public sealed class WmiBrightnessHandler : IWmiBrightnessHandler
    {
        /// <summary>
        /// Any failure yields 0, the same value a monitor at zero brightness returns; only the
        /// debug log records the cause.
        /// </summary>
        public byte GetCurrentBrightness(string monitorInstanceId)
        {
            byte brightness = 0;
            WmiBrightness.WmiResult<byte> result = WmiBrightness.GetCurrentBrightness(monitorInstanceId);
            switch (result.Error)
            {
                case WmiBrightness.Error.Success:
                    brightness = result.Result;
                    break;
                case WmiBrightness.Error.FailedDueToException:
                    this.LogDebug($"Failed to read brightness due to exception {result.Exception}");
                    break;
                case WmiBrightness.Error.FailedManagementObjectNotFound:
                    this.LogDebug("Found no active monitors that supports brightness");
                    break;
                default:
                    // Reached only if the error enum gains a member not listed above, because all
                    // three current codes are handled.
                    throw new Exception($"Unhandled enum error code: {result.Error}");
            }

            return brightness;
        }

        /// <summary>
        /// Nothing is returned, and none of the three known codes throws. Success and a missing
        /// monitor produce debug entries; an exception produces a warning plus a debug entry.
        /// </summary>
        public void SetBrightness(string monitorInstanceId, uint delay, byte targetBrightness)
        {
            WmiBrightness.WmiResult<object> setBrightnessResult = WmiBrightness.SetBrightness(
                monitorInstanceId,
                delay,
                targetBrightness
            );
            switch (setBrightnessResult.Error)
            {
                // Result here is the WMI method's return value, formatted as text.
                case WmiBrightness.Error.Success:
                    this.LogDebug(
                        $"When successfully setting brightness({targetBrightness}) with delay({delay}) for {monitorInstanceId} WmiSetBrightness returned with result: {setBrightnessResult.Result}"
                    );
                    break;
                case WmiBrightness.Error.FailedDueToException:
                    this.LogWarning("Unable to change brightness",
                        setBrightnessResult
                            .Exception);
                    this.LogDebug(
                        $"Unable to change brightness with exception - {setBrightnessResult.Exception}");
                    break;

                case WmiBrightness.Error.FailedManagementObjectNotFound:
                    this.LogDebug(
                        "Failed to get management object when setting brightness for " + monitorInstanceId);
                    break;
                default:
                    throw new Exception("Unhandled enum error code: " + setBrightnessResult.Exception);
            }
        }
    }
}
