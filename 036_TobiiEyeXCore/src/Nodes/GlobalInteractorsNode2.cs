/*
 * Posts a timestamped list of global interactors whenever the provider reports an update whose
 * snapshot includes a specific window ID. Unlike GlobalInteractorsNode, it is driven by the
 * provider's event rather than an input stream, and it also drops deleted and disabled
 * interactors. The handler is attached in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    class GlobalInteractorsNode2 : SourceNode<ITimestampedData<IList<IInteractor>>>
    {
        public GlobalInteractorsNode2(IInteractorProvider globalInteractorProvider, bool moreThanOneLink) : base(moreThanOneLink)        
        {
            globalInteractorProvider.InteractorsUpdated += OnInteractorsUpdated;
        }

        private void OnInteractorsUpdated(object sender, InteractorsUpdatedEventArgs e)
        {
            ISnapshot snapshot = e.Snapshot;

            // Don't post any messages except the ones that come from the dedicated global interactor window.
            const string globalInteractorWindowId = "GlobalInteractorWindowId";
            // Updates that do not include this window ID post nothing, so downstream nodes keep
            // whatever list was posted last.
            if (!snapshot.WindowIds.Contains(globalInteractorWindowId))
            {
                return;
            }

            // The timestamp comes from the snapshot, not from when the event was handled.
            var data = TimestampedData.Create<List<IInteractor>>(snapshot.Interactors.Where(IsValidGlobalInteractor).ToList(), snapshot.Timestamp);

            Post(data);
        }

        private static bool IsValidGlobalInteractor(IInteractor interactor)
        {
            return interactor.Bounds != null && interactor.Bounds.BoundsType == BoundsType.Global && !interactor.IsDeleted && interactor.IsEnabled;
        }
    }
}
