/*
 * Holds the error code and success flag of a brightness call. The dynamic constructor copies Code
 * and Success from any source object. If that fails it logs the error and leaves unset fields at 0
 * and false.
 */
using System;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public class BrightnessApiResult : IResult
    {
        public int ErrorCode { get; set; }
        public bool Success { get; set; }

        public BrightnessApiResult()
        {
        }

        public BrightnessApiResult(dynamic source)
        {
            try
            {
                ErrorCode = (int)source.Code;
                Success = source.Success;
            }
            catch (Exception e)
            {
                this.LogError("BrightnessApiResult failed", e);
            }
        }
    }
}
