/*
 * Disposable contract with a single startup hook, called from the bootstrapper's statistics setup.
 */
using System;

namespace Tobii.EyeX.Interaction.Statistics
{
    public interface IStatisticsModuleManager : IDisposable
    {
        void OnStartup();
    }
}
