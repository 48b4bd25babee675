using System;
using System.Collections.Generic;
using System.Linq;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch
{
    /// <summary>
    /// Serves the tiles of a task switcher, read from its worker, while the switcher is open.
    /// </summary>
    internal abstract class TaskSwitchAgent : WindowInteractorAgent
    {
        private readonly TaskSwitchWorker _worker;

        protected TaskSwitchAgent(string id, TaskSwitchWorker worker) : base(id)
        {
            _worker = worker;
            _worker.AssignAgent(this);
        }

        public override IntPtr WindowHandle => _worker.SwitcherWindowHandle;

        public override IEnumerable<WindowsCoreInteractor> Interactors => _worker.TaskSwitchElements;

        public override bool IsSuspended => _worker.SwitcherWindowHandle == IntPtr.Zero;

        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            return Interactors.Where(t => t.Bounds.IntersectsWith(searchRectangle)).ToList();
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            return Interactors.FirstOrDefault(t => t.Id == id);
        }
    }
}
