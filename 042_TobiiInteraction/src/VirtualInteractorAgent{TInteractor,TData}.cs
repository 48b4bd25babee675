using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    /// <summary>
    /// Manages generic virtual interactors. Based on ProviderInteractorAgent.
    /// </summary>
    public class VirtualInteractorAgent<TInteractor, TData> : ProviderInteractorAgent<IInteractorRepository<TInteractor>> where TInteractor : IInteractor
    {
        /// <summary>
        /// The Delegate for CreateInteractor
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="parentId">The parent Id.</param>
        /// <param name="z">The z-order.</param>
        /// <param name="windowId">The window Id.</param>
        /// <param name="id">The interactor Id.</param>
        /// <returns></returns>
        public delegate TInteractor CreateInteractorDelegate(TData data, string parentId = "_RootId", double z = 0, string windowId = null, string id = null);

        /// <summary>
        /// Invoked only after null arguments have been replaced by defaults, so it never receives a
        /// null parent, window or id.
        /// </summary>
        private readonly CreateInteractorDelegate _createInteractorDelegate;

        /// <summary>
        /// The WindowId.
        /// </summary>
        protected string DefaultWindowId
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="agentId">The agent Id.</param>
        /// <param name="defaultWindowId">The default window id.</param>
        /// <param name="repository">The interactor repository to use.</param>
        /// <param name="createInteractorDelegate">The create interactor delegate to use.</param>
        protected VirtualInteractorAgent(string agentId, string defaultWindowId, IInteractorRepository<TInteractor> repository, CreateInteractorDelegate createInteractorDelegate)
            : base(agentId, repository)
        {
            DefaultWindowId = defaultWindowId;
            _createInteractorDelegate = createInteractorDelegate;
        }

        /// <summary>
        /// Gets the repository.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This interactor agent has been disposed.</exception>
        protected IInteractorRepository<TInteractor> Repository
        {
            get { return Provider; }
        }

        /// <summary>
        /// Adds an interactor to the interactor agent, for the passed data. The interactor will get a unique id, will be added to the default window and get a z-order of 0.
        /// </summary>
        /// <param name="data">The data for which an interactor will be created.</param>
        /// <returns>The newly created interactor.</returns>
        /// <exception cref="ObjectDisposedException">This interactor agent has been disposed.</exception>
        public TInteractor AddInteractorFor(TData data)
        {
            return AddInteractorFor(data, null, 0, null, null);
        }

        /// <summary>
        /// Adds an interactor to the interactor agent, for the passed data. You can assign id, parent id, z order and window id.
        /// </summary>
        /// <param name="data">The data for which an interactor will be created.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="z">The z-order.</param>
        /// <param name="windowId">The window id - default value is _RootWindowId.</param>
        /// <param name="id">The id - default value is a generated Guid.</param>
        /// <exception cref="ObjectDisposedException">This interactor agent has been disposed.</exception>
        /// <returns>The newly created interactor.</returns>
        public TInteractor AddInteractorFor(TData data, string parentId = "_RootId", double z = 0, string windowId = null, string id = null)
        {
            // An explicit null falls back to the same defaults as the optional parameters: root
            // parent, the agent's default window, and a generated id.
            parentId = parentId ?? "_RootId";
            windowId = windowId ?? DefaultWindowId;
            id = id ?? InteractorAgentHelper.GenerateInteractorId();

            var interactor = _createInteractorDelegate(data, parentId, z, windowId, id);

            // The interactor is stored before it is returned. The repository decides when it is
            // sent.
            Repository.Add(interactor);

            return interactor;
        }

        /// <summary>
        /// Finds the interactor.
        /// </summary>
        /// <param name="interactorId">The interactor id.</param>
        /// <returns></returns>
        public TInteractor FindInteractor(string interactorId)
        {
            IInteractor interactor;

            // The TryGet result is ignored. An unknown id gives default(TInteractor), which is
            // null for reference types.
            Repository.TryGet(interactorId, out interactor);

            // This cast throws if the repository holds an interactor of another type under this
            // id.
            return (TInteractor) interactor;
        }

        /// <summary>
        /// Removes the interactor.
        /// </summary>
        /// <param name="interactorId">The interactor id.</param>
        public void RemoveInteractor(string interactorId)
        {
            Repository.Remove(interactorId);
        }

        /// <summary>
        /// Adds the interactors for the passed datas.
        /// </summary>
        /// <param name="datas">The datas.</param>
        /// <returns></returns>
        public IEnumerable<TInteractor> AddInteractorsFor(params TData[] datas)
        {
            // ToList runs the additions immediately, so all interactors are added even if the
            // result is never enumerated.
            return datas.Select(data => AddInteractorFor(data)).Where(interactor => interactor != null).ToList();
        }


        /// <summary>
        /// Finds the interactors.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <returns></returns>
        public IEnumerable<TInteractor> FindInteractors(params string[] ids)
        {
            // Ids that are not found are left out, so the result may be shorter than ids.
            return ids.Select(FindInteractor).Where(interactor => interactor != null).ToList();
        }

        /// <summary>
        /// Removes the interactors.
        /// </summary>
        /// <param name="ids">The ids.</param>
        public void RemoveInteractors(params string[] ids)
        {
            foreach (var id in ids)
            {
                RemoveInteractor(id);
            }
        }

        /// <summary>
        /// Temporarily stop automatically sending snapshots.
        /// </summary>
        public void Suspend()
        {
            // Snapshots are only suppressed, not queued. Changes made meanwhile are sent with the
            // next snapshot after Resume.
            SnapshotsSuspended = true;
        }

        /// <summary>
        /// Resumes automatically sending snapshots.
        /// </summary>
        public void Resume()
        {
            SnapshotsSuspended = false;
        }

        /// <summary>
        /// Clear all interactors in the repository. Will be added back as BeginInteractorSnapshots is called.
        /// </summary>
        public void Clear()
        {
            Repository.Clear();
        }

        #region Dispose

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged
        /// resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Interactors are cleared before the base dispose, while the repository is still
                // reachable through Provider.
                Repository.Clear();
            }
            base.Dispose(disposing);
        }
        #endregion

    }
}
