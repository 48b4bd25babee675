/*
 * Contract for an owner that starts statistics modules and can be disposed.
 */
using System;

namespace Tobii.EyeX.Interaction.Statistics
{
    public interface IStatisticsModuleManager : IDisposable
    {
        void OnStartup();
    }
}
