/*
 * Owns the virtual windows, keeping them in a VirtualWindowsRepository and publishing them in
 * snapshots. Create methods build a window and add it to the repository, which queues it as dirty.
 * When the host is an IInternalHost, they also force a snapshot over the window's bounds; deleting
 * a window removes it and forces a snapshot with empty bounds. On each query,
 * PreviewHandleQueryAsync suspends snapshots unless the repository has pending changes.
 * PopulateSnapshotAsync then writes every window it returns, along with the window ids those
 * windows need.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class VirtualWindowsAgent : ProviderInteractorAgent<IInteractorRepository<VirtualWindowBase>>
    {
        private readonly IInternalHost _internalHost;

        public VirtualWindowsAgent(IHost host)
            : base(nameof(VirtualWindowsAgent), new VirtualWindowsRepository(), cacheTimeout: TimeSpan.FromTicks(-1))
        {
            // This is null when the host is not an IInternalHost, and every forced snapshot below
            // is then skipped.
            _internalHost = host as IInternalHost;
        }

        /// <summary>
        /// Null if Provider is not a VirtualWindowsRepository; the constructor always supplies one.
        /// </summary>
        protected VirtualWindowsRepository Repository => Provider as VirtualWindowsRepository;

        protected override async Task PreviewHandleQueryAsync(Query query, CancellationToken cancellationToken)
        {
            // If there are any newly created ff virtual windows since last request, we want you to receive them even if they don't yet overlap the requested window.
            SnapshotsSuspended = !Repository.HasPendingChanges;

            // Awaits an already completed task, so the method finishes synchronously.
            await Task.FromResult(0);
        }

        protected override async Task PopulateSnapshotAsync(Snapshot snapshot, Query query, CancellationToken cancellationToken)
        {
            // Dirty windows that are not already among the current ones come first, followed by
            // all current windows.
            var interactors = (await Repository.FindIntersectingAsync());
            foreach (var virtualWindow in interactors)
            {
                PopulateSnapshotWithInteractor(snapshot, virtualWindow);
                // For a free-floating window this is its own id; for a z-linked one it is the
                // linked window's id.
                snapshot.AddWindowId(virtualWindow.WindowId);

                if (virtualWindow is ZLinkedVirtualWindow)
                {
                    // A z-linked window's own id is added too, so both ids appear in the snapshot.
                    snapshot.AddWindowId(virtualWindow.Id);
                }
            }
        }

        /// <summary>
        /// CreateFreeFloatingVirtualWindow
        /// </summary>
        /// <param name="name"></param>
        /// <param name="bounds"></param>
        /// <param name="nonOccluding"></param>
        /// <param name="z"></param>
        /// <returns>VirtualWindow</returns>
        public async Task<VirtualWindowBase> CreateFreeFloatingVirtualWindowAsync(string name, Rectangle bounds, bool nonOccluding = false, int z = 0)
        {
            var virtualWindow = new FreeFloatingVirtualWindow(name, bounds, nonOccluding, z);

            // Add queues the window as dirty, so the next query sees pending changes and is not
            // suspended.
            Repository.Add(virtualWindow);

            if (_internalHost != null)
            {
                // The handler is attached only after this await completes, so data changes made
                // before then do not force a snapshot.
                await _internalHost.ForceSendSnapshot(virtualWindow.GetBounds(), this).ConfigureAwait(false);
            }

            ((ICachedBoundsInteractor)virtualWindow).AnyDataChanged += OnAnyFreeFloatingVirtualWindowDataChanged;

            return virtualWindow;
        }

        /// <summary>
        /// Being async void, this handler returns to the event raiser without waiting for the send,
        /// and the raiser cannot catch its failures.
        /// </summary>
        private async void OnAnyFreeFloatingVirtualWindowDataChanged(object sender, EventArgs eventArgs)
        {
            if (_internalHost != null)
            {
                await _internalHost.ForceSendSnapshot(((VirtualWindowBase)sender).GetBounds(), this).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// CreateZLinkedVirtualWindow
        /// </summary>
        /// <param name="name"></param>
        /// <param name="bounds"></param>
        /// <param name="zLinkedToWindowId"></param>
        /// <param name="nonOccluding"></param>
        /// <param name="z"></param>
        public async Task<VirtualWindowBase> CreateZLinkedVirtualWindowAsync(string name, Rectangle bounds, string zLinkedToWindowId, bool nonOccluding = false, int z = 0)
        {
            // No AnyDataChanged handler is attached on this path, so later changes to this window
            // do not force a snapshot from here.
            var virtualWindow = new ZLinkedVirtualWindow(name, bounds, zLinkedToWindowId, nonOccluding, z);

            Repository.Add(virtualWindow);

            if (_internalHost != null)
            {
                await _internalHost.ForceSendSnapshot(virtualWindow.GetBounds(), this).ConfigureAwait(false);
            }

            return virtualWindow;
        }

        /// <summary>
        /// Delete virtual window by name
        /// </summary>
        /// <param name="name"></param>
        public async Task DeleteVirtualWindow(string name)
        {
            // Derives the id the same way as the VirtualWindowBase constructor, so the same name
            // finds the window.
            var id = Snapshot.GenerateVirtualWindowId(name);
            // The handler is detached before removal; a name with no window skips this, and the
            // Remove call still runs.
            if (Repository.TryGet(id, out IInteractor interactor))
            {
                ((ICachedBoundsInteractor)interactor).AnyDataChanged -= OnAnyFreeFloatingVirtualWindowDataChanged;
            }
            Repository.Remove(id);

            if (_internalHost != null)
            {
                // The window is gone, so Rectangle.Empty is passed instead of its bounds.
                await _internalHost.ForceSendSnapshot(Rectangle.Empty, this).ConfigureAwait(false);
            }
        }
    }
}
