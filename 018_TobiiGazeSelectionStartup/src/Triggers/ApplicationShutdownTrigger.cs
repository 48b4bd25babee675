/*
 * Exports a trigger, found by its Id metadata, that fires Triggered with a null payload whenever
 * App raises ApplicationSleep. It casts Application.Current to App, so it must be created after
 * that App exists.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Threading;
using Tobii.GazeSelection.Common;
using Tobii.GazeSelection.StateMachine;

namespace Tobii.GazeSelection.Startup.Triggers
{
    [Export(typeof(ITrigger))]
    [ExportMetadata("Id", "ApplicationShutdownTrigger")]
    public class ApplicationShutdownTrigger : ITrigger
    {
        public event EventHandler<TriggeredEventArgs> Triggered;

        public ApplicationShutdownTrigger()
        {
            var app = (App)Application.Current;
            app.ApplicationSleep += (sender, args) =>
            {
                if (Triggered != null) Triggered(sender, new TriggeredEventArgs(null));
            };
        }
    }
}
