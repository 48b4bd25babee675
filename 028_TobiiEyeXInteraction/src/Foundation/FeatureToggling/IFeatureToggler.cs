using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.FeatureToggling
{
    /// <summary>
    /// Runs and halts the registered features: by their setting and availability while the toggler
    /// runs, or by their own notifiable state.
    /// </summary>
    public interface IFeatureToggler : IRunnable
    {
        void RegisterRunnable(
            RunnableBase runnable,
            Func<IUserSettings, ISettingsPart> setting,
            Expression<IsEnabledModifyingDelegate> isEnabledModifyingExpression = null);

        Task RegisterRunnable(RunnableBase runnable, INotifiableRunnableState runnableState);
    }
}
