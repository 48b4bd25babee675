/*
 * Exposes virtual windows to snapshot queries through a VirtualWindowsRepository: each snapshot
 * gets every interactor the repository returns, plus their window ids. Creating a window adds it
 * to the repository and then has the host force a snapshot over its bounds. Deleting a window
 * removes it by an id derived from its name.
 */
namespace Tobii.EyeX
{
    public class VirtualWindowsAgent : ProviderInteractorAgent<IInteractorRepository<VirtualWindowInteractorBase>>
    {
        private readonly Host _host;

        public VirtualWindowsAgent(Host host)
            : base("VirtualWindowsAgent", new VirtualWindowsRepository(), new System.TimeSpan(-1L))
        {
            _host = host;
        }

        protected VirtualWindowsRepository Repository
        {
            get { return Provider as VirtualWindowsRepository; }
        }

        protected override async System.Threading.Tasks.Task PreviewHandleQueryAsync(Model.Query query, System.Threading.CancellationToken cancellationToken)
        {
            // Snapshots are suspended while the repository has no dirty or deleted interactors.
            // This check runs before PopulateSnapshotAsync, whose call to FindIntersectingAsync
            // drains the dirty queue.
            SnapshotsSuspended = !Repository.HasPendingChanges;
        }

        protected override async System.Threading.Tasks.Task PopulateSnapshotAsync(Model.Snapshot snapshot, Model.Query query, System.Threading.CancellationToken cancellationToken)
        {
            var intersecting = await Repository.FindIntersectingAsync();

            foreach (var interactor in intersecting)
            {
                PopulateSnapshotWithInteractor(snapshot, interactor);
                
                // Each interactor adds its WindowId. For a z-linked window that is the linked
                // window's id, so its own Id is added as well.
                snapshot.AddWindowId(interactor.WindowId);

                if(interactor is ZLinkedVirtualWindow)
                    snapshot.AddWindowId(interactor.Id);
            }
        }

        public async System.Threading.Tasks.Task<VirtualWindowInteractorBase> CreateFreeFloatingVirtualWindowAsync(
            string name, 
            Client.Rect bounds, 
            bool nonOccluding = false, 
            int z = 0)
        {
            var virtualWindow = new FreeFloatingVirtualWindow(name, bounds, nonOccluding, z);
           
            // Add also queues the window as dirty before the host is asked to force a snapshot
            // over its bounds.
            Repository.Add(virtualWindow);
            
            await _host.ForceSendSnapshot(virtualWindow.GetBounds(), this);

            return virtualWindow;
        }

        public async System.Threading.Tasks.Task<VirtualWindowInteractorBase> CreateZLinkedVirtualWindowAsync(
            string name, 
            Client.Rect bounds, 
            string zLinkedToWindowId, 
            bool nonOccluding = false,
            int z = 0)
        {
            var virtualWindow = new ZLinkedVirtualWindow(name, bounds, zLinkedToWindowId, nonOccluding, z);
           
            Repository.Add(virtualWindow);

            await _host.ForceSendSnapshot(virtualWindow.GetBounds(), this);

            return virtualWindow;
        }

        public void DeleteVirtualWindow(string name)
        {
            // Remove takes an id, not a name, so the name is first converted with
            // Model.Snapshot.GenerateVirtualWindowId.
            var id = Model.Snapshot.GenerateVirtualWindowId(name);
            Repository.Remove(id);
        }
    }
}
