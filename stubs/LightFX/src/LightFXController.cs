// Stands in for the AlienFX lighting SDK's LightFX.dll (namespace LightFX), as keyboard light (111) calls it:
// a machine with no AlienFX lighting devices. Initialization reports that no device is present.
using System.Text;

namespace LightFX
{
    public enum LFX_Result
    {
        LFX_Success = 0,
        LFX_Failure,
        LFX_Error_NoInit,
        LFX_Error_NoDevs,
        LFX_Error_NoLights,
        LFX_Error_BuffSize
    }

    public struct LFX_ColorStruct
    {
        public byte Red;
        public byte Green;
        public byte Blue;
        public byte Brightness;

        public LFX_ColorStruct(byte red, byte green, byte blue, byte brightness)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Brightness = brightness;
        }
    }

    public class LightFXController
    {
        private bool _initialized;

        public LFX_Result LFX_Initialize()
        {
            _initialized = true;
            return LFX_Result.LFX_Error_NoDevs;
        }

        public LFX_Result LFX_Release()
        {
            _initialized = false;
            return LFX_Result.LFX_Success;
        }

        public LFX_Result LFX_Update() => _initialized ? LFX_Result.LFX_Error_NoDevs : LFX_Result.LFX_Error_NoInit;

        public LFX_Result LFX_SetLightColor(uint devIndex, uint lightIndex, LFX_ColorStruct color) => LFX_Update();

        public LFX_Result LFX_GetLightDescription(uint devIndex, uint lightIndex, out StringBuilder lightDesc, int lightDescSize)
        {
            lightDesc = new StringBuilder(lightDescSize);
            return LFX_Update();
        }
    }
}
