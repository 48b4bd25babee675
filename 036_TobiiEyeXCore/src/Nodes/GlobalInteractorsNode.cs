/*
 * For each snapshot on the input stream, emits a list holding only the interactors whose bounds
 * are global, stamped with the snapshot's own timestamp. The constructor creates the subscription,
 * and disposing the node disposes that subscription.
 */
using System.Linq;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace Tobii.EyeX.Core.Nodes
{
    class GlobalInteractorsNode : RxPropagatorNode<ISnapshot, ITimestampedData<System.Collections.Generic.IList<IInteractor>>>
    {
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public GlobalInteractorsNode(bool moreThanOneLink) : base(moreThanOneLink)
        {
            InputObservable.Select(
                snapshot => TimestampedData.Create<System.Collections.Generic.List<IInteractor>>(
                    snapshot.Interactors.Where(IsGlobalInteractor).ToList(),
                    snapshot.Timestamp))
            .Subscribe(OutputObserver)
            .AddToDisposable(_disposableResources);
        }

        private static bool IsGlobalInteractor(IInteractor interactor)
        {
            // Bounds is checked for null before BoundsType is read, so interactors without bounds
            // are left out instead of throwing.
            return interactor.Bounds != null && interactor.Bounds.BoundsType == BoundsType.Global;
        }

        protected override void DisposeManagedResources()
        {
            // Disposing the subscription stops further snapshots from being forwarded before the
            // base class disposes its own resources.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}
