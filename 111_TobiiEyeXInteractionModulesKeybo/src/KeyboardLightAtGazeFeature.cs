using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    /// <summary>
    /// Feature for giving keyboard fancy light calibration when a user directs their gaze toward it.
    /// </summary>
    public class KeyboardLightAtGazeFeature : RunnableBase
    {
        /// <summary>
        /// Both lifecycle hooks are empty, so running or halting this feature changes no lights.
        /// </summary>
        protected override void OnRun()
        {
        }

        protected override void OnHalt()
        {
        }
    }
}
