/*
 * Exposes the foreground window's title bar buttons as interactors and has no window handle of its
 * own. On each query it asks the TitleBarButtonsWorker to rebuild its button list; the worker
 * skips the rebuild while the pause after its previous one lasts. The agent then keeps the
 * worker's list and filters it by the search rectangle.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TitleBarButtons
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tobii.Tech.NETCommon.Mathematics;
    using Common;

    internal class TitleBarButtonsAgent : WindowInteractorAgent
    {
        private readonly TitleBarButtonsWorker _worker;
        private readonly ITouchpadManager _touchpadManager;
        private List<WindowsCoreInteractor> _elementsCache =  new List<WindowsCoreInteractor>();

        public TitleBarButtonsAgent(TitleBarButtonsWorker worker, ITouchpadManager touchpadManager)
            : base("TitleBarButtons")
        {
            _worker = worker;
            _touchpadManager = touchpadManager;
            _worker.AssignAgent(this);
        }

        public override IEnumerable<WindowsCoreInteractor> Interactors => _elementsCache;

        public override IntPtr WindowHandle => IntPtr.Zero;

        public override bool IsSuspended => !_touchpadManager.RequiresInteractors;

        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles,
            Rectangle searchRectangle)
        {
            // The requested window handles are not used; the result depends only on the worker's
            // current list.
            _worker.InvalidateInteractors();
            _elementsCache = _worker.GetInteractors();
            if (_elementsCache != null && _elementsCache.Any())
            {
                return _elementsCache.Where(t => t.Bounds.IntersectsWith(searchRectangle)).ToList();
            }

            return new List<WindowsCoreInteractor>();
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            // Searches the list kept by the last query, so ids of buttons found then can be
            // resolved until the next query replaces it.
            return _elementsCache.FirstOrDefault(t => t.Id == id);
        }

        public override void OnProcessAgentRegistered(int processId)
        {
        }

        public override void OnProcessAgentUnregistered(int processId)
        {
        }
    }
}
