/*
 * Registers a runnable whose enabled state follows an aggregate over other runnables: whenever any
 * serviced runnable's IsRunningChanged fires, the aggregate is re-run over all of them.
 */
using System;
using System.Linq;

namespace Tobii.EyeX.Interaction.Core.FeatureToggling
{
    public static class IFeatureTogglerExtensions
    {
        public static void RegisterServicingRunnable(this IFeatureToggler featureToggler,
                                                     RunnableBase servicingRunnable,
                                                     Func<RunnableBase[], bool> isEnabledAggregateFunc,
                                                     params RunnableBase[] servicedRunnables)
        {
            // Starts disabled, so the servicing runnable waits for the first IsRunningChanged that
            // makes the aggregate true.
            var notifiableState = new NotifiableRunnableState();
            Func<bool> isEnabledExpression = () => isEnabledAggregateFunc(servicedRunnables);

            servicedRunnables.ToList().ForEach(t =>
                                               {
                                                   t.IsRunningChanged += (e, a) =>
                                                                         notifiableState.Enabled = isEnabledExpression();
                                               });

            featureToggler.RegisterRunnable(servicingRunnable, notifiableState);
        }
    }
}
