/*
 * Wraps a LightFXController. Construction exceptions are caught and reported through
 * WasSuccessfullyInitialized, and every other member forwards its call directly to the controller.
 */
using System;
using LightFX;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Interaction.Modules;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class LightFXWrapper: ILightFXWrapper
    {
        LightFXController LightFxController { get; set; }

        public bool WasSuccessfullyInitialized { get; set; }

        /// <summary>
        /// When construction fails the controller stays null, so the forwarding methods throw until
        /// CreateNewLightFxController succeeds. Callers should check WasSuccessfullyInitialized
        /// first.
        /// </summary>
        public LightFXWrapper()
        {
            try
            {
                LightFxController = new LightFXController();
                WasSuccessfullyInitialized = true;
            }
            catch (Exception e)
            {
                WasSuccessfullyInitialized = false;
                // Logs the inner exception's message when there is one, and otherwise the outer
                // exception's message.
                this.LogInfo($"LightFXWrapper Exception: {e.InnerException?.Message ?? e.Message}");
            }
        }
        public bool LFX_Initialize()
        {
            // Only LFX_Success maps to true; every other result code gives false.
            return LightFxController.LFX_Initialize() == LFX_Result.LFX_Success;
        }

        /// <summary>
        /// Replaces the controller without releasing the previous one and without updating
        /// WasSuccessfullyInitialized. Exceptions here reach the caller.
        /// </summary>
        public void CreateNewLightFxController()
        {
            LightFxController = new LightFXController();
        }
        public void LFX_Update()
        {
            LightFxController.LFX_Update();
        }
        public void LFX_SetLightColor(uint i, uint apiIndex, LFX_ColorStruct color)
        {
            LightFxController.LFX_SetLightColor(i, apiIndex, color);
        }
        public void LFX_Release()
        {
            LightFxController.LFX_Release();
        }

        public void LFX_GetLightDescription(uint devIndex, uint lightIndex, out System.Text.StringBuilder lightDesc, int devDescSize)
        {
            LightFxController.LFX_GetLightDescription(devIndex, lightIndex, out lightDesc, devDescSize);
        }
    }
}
