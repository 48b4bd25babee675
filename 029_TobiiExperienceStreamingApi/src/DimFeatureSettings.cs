/*
 * Holds dimming-related time spans, each with a default, plus a screen dimmer reference; every
 * property is publicly settable and nothing here checks the values.
 */
using System;
using Tobii.Experience.Streaming.Domain.Actions;

namespace Tobii.Experience.Streaming.Api
{
    public class DimFeatureSettings
    {
        public TimeSpan DimTimeOut { get; set; } = TimeSpan.FromSeconds(15);
        public TimeSpan CheckHidInputInterval { get; set; } = TimeSpan.FromMilliseconds(250);
        public TimeSpan InputPresentToAbsentTime { get; set; } = TimeSpan.FromMilliseconds(6000);
        public TimeSpan UndimAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(200);
        public TimeSpan DimAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(600);
        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns it.
        /// </summary>
        public IScreenDimmer ScreenDimmer { get; set; }
    }
}
