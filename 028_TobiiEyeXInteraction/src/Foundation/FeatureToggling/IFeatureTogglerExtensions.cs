/*
 * Registers a runnable that follows its serviced runnables: when any of them changes running
 * state, the aggregate function is re-evaluated, and its result drives the servicing runnable
 * through a notifiable state.
 */
using System.Linq;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Foundation.FeatureToggling
{
    public static class IFeatureTogglerExtensions
    {
        public static async Task RegisterServicingRunnable(
            this IFeatureToggler featureToggler,
            RunnableBase servicingRunnable,
            System.Func<RunnableBase[], bool> isEnabledAggregateFunc,
            params RunnableBase[] servicedRunnables)
        {
            // The state starts disabled, so the servicing runnable stays stopped until a serviced
            // runnable changes running state.
            var notifiableState = new NotifiableRunnableState();
            var isEnabledExpression = new System.Func<bool>(() => isEnabledAggregateFunc(servicedRunnables));
            servicedRunnables.ToList().ForEach(
                t =>
                {
                    t.IsRunningChanged += (e, a) => notifiableState.Enabled = isEnabledExpression();
                });
            await featureToggler.RegisterRunnable(servicingRunnable, notifiableState);
        }
    }
}
