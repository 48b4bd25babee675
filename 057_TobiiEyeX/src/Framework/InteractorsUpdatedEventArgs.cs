using System;
using System.Diagnostics;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Event argument carrying the snapshot of updated interactors.
    /// </summary>
    [DebuggerStepThrough]
    public partial class InteractorsUpdatedEventArgs : EventArgs
    {
        public InteractorsUpdatedEventArgs(ISnapshot snapshot)
        {
            // The snapshot is stored as given, with no null check.
            Snapshot = snapshot;
        }

        public ISnapshot Snapshot { get; set; }
    }
}
