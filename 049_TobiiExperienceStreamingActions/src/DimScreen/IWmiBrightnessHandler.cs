/*
 * Abstracts reading and setting a monitor's WMI brightness, addressed by monitor instance
 * identifier.
 */
namespace Tobii.Experience.Streaming.Actions.DimScreen
{
    public interface IWmiBrightnessHandler
    {
        void SetBrightness(string monitorInstanceId, uint delay, byte targetBrightness);
        byte GetCurrentBrightness(string monitorInstanceId);
    }
}
