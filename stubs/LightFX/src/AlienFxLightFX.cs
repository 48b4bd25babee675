// Stands in for the AlienFX lighting SDK's LightFX.dll as LED control (032) calls it (namespace
// Tobii.EyeX.Interaction.Modules.LedControl.Device.AlienFx.LightFX): a machine with no AlienFX lighting devices.
// Initialization reports that no device is present, and every device query fails.
using System.Text;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device.AlienFx.LightFX
{
    public enum LFX_Result
    {
        LFX_SUCCESS = 0,
        LFX_FAILURE,
        LFX_ERROR_NOINIT,
        LFX_ERROR_NODEVS,
        LFX_ERROR_NOLIGHTS,
        LFX_ERROR_BUFFSIZE
    }

    public enum LFX_DeviceType
    {
        LFX_DEVICETYPE_UNKNOWN = 0,
        LFX_DEVICETYPE_NOTEBOOK,
        LFX_DEVICETYPE_DESKTOP,
        LFX_DEVICETYPE_SERVER,
        LFX_DEVICETYPE_DISPLAY,
        LFX_DEVICETYPE_MOUSE,
        LFX_DEVICETYPE_KEYBOARD,
        LFX_DEVICETYPE_GAMEPAD,
        LFX_DEVICETYPE_SPEAKER,
        LFX_DEVICETYPE_OTHER
    }

    /// <summary>
    /// A light's place as bits of a 3 x 3 x 3 grid of cells.
    /// </summary>
    public enum LFX_Position
    {
    }

    public struct LFX_ColorStruct
    {
        public byte red;
        public byte green;
        public byte blue;
        public byte brightness;

        public LFX_ColorStruct(byte brightness, byte red, byte green, byte blue)
        {
            this.brightness = brightness;
            this.red = red;
            this.green = green;
            this.blue = blue;
        }
    }

    public interface ILigthController
    {
        LFX_Result LFX_Initialize();
        LFX_Result LFX_Release();
        LFX_Result LFX_Update();
        LFX_Result LFX_GetNumDevices(out uint numDevices);
        LFX_Result LFX_GetDeviceDescription(uint devIndex, out StringBuilder devDesc, int devDescSize, out LFX_DeviceType devType);
        LFX_Result LFX_GetNumLights(uint devIndex, out uint numLights);
        LFX_Result LFX_GetLightLocation(uint devIndex, uint lightIndex, out LFX_Position lightLoc);
        LFX_Result LFX_GetLightColor(uint devIndex, uint lightIndex, out LFX_ColorStruct lightCol);
        LFX_Result LFX_SetLightColor(uint devIndex, uint lightIndex, LFX_ColorStruct lightCol);
    }

    public class LightFXController : ILigthController
    {
        private bool _initialized;

        public LFX_Result LFX_Initialize()
        {
            _initialized = true;
            return LFX_Result.LFX_ERROR_NODEVS;
        }

        public LFX_Result LFX_Release()
        {
            _initialized = false;
            return LFX_Result.LFX_SUCCESS;
        }

        private LFX_Result NoDevice => _initialized ? LFX_Result.LFX_ERROR_NODEVS : LFX_Result.LFX_ERROR_NOINIT;

        public LFX_Result LFX_Update() => NoDevice;

        public LFX_Result LFX_GetNumDevices(out uint numDevices)
        {
            numDevices = 0;
            return NoDevice;
        }

        public LFX_Result LFX_GetDeviceDescription(uint devIndex, out StringBuilder devDesc, int devDescSize, out LFX_DeviceType devType)
        {
            devDesc = new StringBuilder(devDescSize);
            devType = LFX_DeviceType.LFX_DEVICETYPE_UNKNOWN;
            return NoDevice;
        }

        public LFX_Result LFX_GetNumLights(uint devIndex, out uint numLights)
        {
            numLights = 0;
            return NoDevice;
        }

        public LFX_Result LFX_GetLightLocation(uint devIndex, uint lightIndex, out LFX_Position lightLoc)
        {
            lightLoc = default(LFX_Position);
            return NoDevice;
        }

        public LFX_Result LFX_GetLightColor(uint devIndex, uint lightIndex, out LFX_ColorStruct lightCol)
        {
            lightCol = default(LFX_ColorStruct);
            return NoDevice;
        }

        public LFX_Result LFX_SetLightColor(uint devIndex, uint lightIndex, LFX_ColorStruct lightCol) => NoDevice;
    }
}
