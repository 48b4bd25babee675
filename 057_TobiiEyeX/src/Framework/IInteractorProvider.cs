using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An interface for any object providing interactors.
    /// </summary>
    public interface IInteractorProvider
    {
        /// <summary>
        /// Occurs when interactors are updated in the provider.
        /// </summary>
        event EventHandler<InteractorsUpdatedEventArgs> InteractorsUpdated;
    }

    /// <summary>
    /// Event arguments for the InteractorsUpdated event.
    /// </summary>
    public partial class InteractorsUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="windowIds">IDs of the affected windows</param>
        public InteractorsUpdatedEventArgs(IEnumerable<string> windowIds) 
        {
            // The sequence is stored as given, without a copy, so a lazy sequence is enumerated
            // again on each read.
            WindowIds = windowIds;
        }

        /// <summary>
        /// Collection of IDs of all affected windows.
        /// </summary>
        public IEnumerable<string> WindowIds { get; private set; }
    }
}
