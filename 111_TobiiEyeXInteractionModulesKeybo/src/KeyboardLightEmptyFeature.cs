/*
 * Supplies a named runnable feature whose run and halt steps do no work and finish at once, so it
 * can be registered and toggled without acting on anything.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class KeyboardLightEmptyFeature : RunnableBase
    {
        public KeyboardLightEmptyFeature()
            : base(null)
        {
        }

        #region RunnableBase members

        protected override string FeatureName => "Keyboard Light Empty";

        protected override Task OnRun() => Task.CompletedTask;

        protected override Task OnHalt() => Task.CompletedTask;

        #endregion RunnableBase members
    }
}
