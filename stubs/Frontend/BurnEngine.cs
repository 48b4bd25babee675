// Stands in for the WiX Burn engine, which is a native host program and is not rebuilt: it raises the
// engine's detect, plan and apply events with BootstrapperCore's event argument types. Like the real
// engine, Detect, Plan and Apply only queue the work; RunPending does it, outside the caller's handler.
using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Frontend
{
    public sealed class BurnEngine
    {
        private const string PackageId = "Product";
        private readonly Queue<Action> _work = new Queue<Action>();

        /// <summary>What detection finds of the bundle's package on this machine.</summary>
        public PackageState InstalledState { get; set; } = PackageState.Absent;

        /// <summary>The HRESULT the apply ends with; negative values are failures.</summary>
        public int ApplyStatus { get; set; }

        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        public event EventHandler<DetectCompleteEventArgs> DetectComplete;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;

        public void Detect()
        {
            _work.Enqueue(() =>
            {
                DetectPackageComplete?.Invoke(this, new DetectPackageCompleteEventArgs(PackageId, 0, InstalledState));
                DetectComplete?.Invoke(this, new DetectCompleteEventArgs(0));
            });
        }

        public void Plan(LaunchAction action)
        {
            _work.Enqueue(() => PlanComplete?.Invoke(this, new PlanCompleteEventArgs(0)));
        }

        public void Apply()
        {
            _work.Enqueue(() =>
            {
                // A failing run stops half way.
                var end = ApplyStatus < 0 ? 50 : 100;
                for (var progress = 0; progress <= end; progress += 25)
                {
                    ExecuteProgress?.Invoke(this, new ExecuteProgressEventArgs(PackageId, progress, progress));
                }

                ApplyComplete?.Invoke(this, new ApplyCompleteEventArgs(ApplyStatus, ApplyRestart.None));
            });
        }

        public void RunPending()
        {
            while (_work.Count > 0)
            {
                _work.Dequeue()();
            }
        }
    }
}
