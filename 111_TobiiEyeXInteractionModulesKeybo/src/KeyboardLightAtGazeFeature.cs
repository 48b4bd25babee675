using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    /// <summary>
    /// Feature for giving keyboard fancy light calibration when a user directs their gaze toward it.
    /// </summary>
    public class KeyboardLightAtGazeFeature : RunnableBase
    {
        protected override string FeatureName => "Keyboard Light At Gaze";

        /// <summary>
        /// Both lifecycle hooks are empty, so running or halting this feature changes no lights.
        /// </summary>
        protected override Task OnRun() => Task.CompletedTask;

        protected override Task OnHalt() => Task.CompletedTask;
    }
}
