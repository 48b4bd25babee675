using System;
using System.Collections.Generic;
using System.Linq;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Desktop
{
    /// <summary>
    /// Serves the desktop icons for queries on the desktop's list view.
    /// </summary>
    internal class DesktopAgent : WindowInteractorAgent
    {
        private readonly DesktopWorker _worker;
        private IntPtr _listViewHandle;
        private List<WindowsCoreInteractor> _interactors = new List<WindowsCoreInteractor>();

        public DesktopAgent(DesktopWorker worker) : base("Desktop")
        {
            _worker = worker;
        }

        public override IntPtr WindowHandle => _listViewHandle;

        public override IEnumerable<WindowsCoreInteractor> Interactors => _interactors;

        public override bool IsSuspended => _listViewHandle == IntPtr.Zero;

        /// <summary>
        /// The list view belongs to the explorer process the agent is registered for; it is found again each time
        /// that process is registered.
        /// </summary>
        public override void OnProcessAgentRegistered(int processId)
        {
            _listViewHandle = _worker.FindDesktopListView();
        }

        public override void OnProcessAgentUnregistered(int processId)
        {
            _listViewHandle = IntPtr.Zero;
            _interactors = new List<WindowsCoreInteractor>();
        }

        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            _interactors = _worker.GetInteractors(this, _listViewHandle);
            return _interactors.Where(t => t.Bounds.IntersectsWith(searchRectangle)).ToList();
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            return _interactors.FirstOrDefault(t => t.Id == id);
        }
    }
}
