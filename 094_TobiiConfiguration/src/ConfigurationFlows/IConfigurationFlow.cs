/*
 * Contract for one configuration step: it is started with Run for a tracker url, reports its
 * outcome through Done and is disposed by its owner.
 */
using System;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Contract;

namespace Tobii.Configuration.ConfigurationFlows
{
    public interface IConfigurationFlow : IDisposable
    {
        event EventHandler<ConfigurationResultEventArgs> Done;

        FlowType Type { get; }

        void Run(EyeTrackerUrl eyeTrackerUrl);
    }
}
