/*
 * Wraps the LightFX library calls to initialize, set per-light colors, push updates and release.
 * It also reads a light's description and records whether initialization succeeded.
 */
using System.Text;
using LightFX;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public interface ILightFXWrapper
    {
        bool WasSuccessfullyInitialized { get; set; }
        bool LFX_Initialize();
        void CreateNewLightFxController();
        void LFX_Update();
        void LFX_SetLightColor(uint i, uint apiIndex, LFX_ColorStruct color);
        void LFX_Release();
        void LFX_GetLightDescription(uint devIndex, uint lightIndex, out StringBuilder lightDesc, int devDescSize);
    }
}
