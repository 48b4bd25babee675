/*
 * Supplies File Explorer interactors on demand. Each query keeps only windows of class
 * CabinetWClass and asks the current per-process detector for elements in the search rectangle.
 * Only elements rooted in those windows and carrying an activatable behavior become interactors
 * that tap their centre when activated. The result replaces _interactors, so lookups by id and
 * activation use the latest query. Detectors are kept per process id, and the most recently
 * registered one serves queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tobii.EyeX.Discovery;
using Tobii.EyeX.Discovery.Expressions.Behaviors;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Presentation.Interactivity;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Highlighting;
using Window = System.Windows.Window;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;


namespace Tobii.EyeX.Interaction.Modules.WindowsCore.FileExplorer
{
    class FileExplorerWindowAgent : WindowInteractorAgent
    {
        private readonly IInteractableElementDetector _interactableElementDetector;
        private readonly IWindowInfoManager _windowInfoManager;
        private readonly IInputEmulationProvider _inputEmulationProvider;
        private IProcessInteractableElementDetector _processInteractableElementDetector;
        /// <summary>
        /// Detectors by process id, kept so each can be disposed when its own process unregisters.
        /// </summary>
        private readonly Dictionary<int, IProcessInteractableElementDetector> _processDetectors = new Dictionary<int, IProcessInteractableElementDetector>();
        private readonly object _interactorsLock = new object();

        public FileExplorerWindowAgent(IInteractableElementDetector interactableElementDetector, 
            IWindowInfoManager windowInfoManager, IInputEmulationProvider inputEmulationProvider) 
            : base("WindowsExplorer")
        {
            _interactableElementDetector = interactableElementDetector;
            _windowInfoManager = windowInfoManager;
            _inputEmulationProvider = inputEmulationProvider;
        }

        private List<WindowsCoreInteractor> _interactors = new List<WindowsCoreInteractor>();

        public override IEnumerable<WindowsCoreInteractor> Interactors
        {
            get
            {
                lock (_interactorsLock)
                {
                    return _interactors;
                }
            }
        }

        public override IntPtr WindowHandle
        {
            get { return IntPtr.Zero; }
        }
        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            var windowHanldes = windowHandles.Where(t => _windowInfoManager.GetWindowClassName(t) == "CabinetWClass").ToList();
            if (windowHanldes.Count == 0)
            {
                // No explorer window is present, so null is returned rather than an empty list,
                // and the previous _interactors list is left as it was.
                return null;
            }
            lock (_interactorsLock)
            {
                // ToList runs the lazy iterator inside the lock, so the detector query happens
                // while the lock is held.
                _interactors = GetInteractorsInRectangleInternal(windowHanldes, searchRectangle).ToList();
                return _interactors;
            }
        }

        public override void OnProcessAgentRegistered(int processId)
        {
            // The last registered process's detector serves queries; earlier ones are kept until
            // their process unregisters.
            _processInteractableElementDetector = _interactableElementDetector.GetDetectorForProcess(processId);
            _processDetectors[processId] = _processInteractableElementDetector;

        }

        public override void OnProcessAgentUnregistered(int processId)
        {
            IProcessInteractableElementDetector detector;
            if (!_processDetectors.TryGetValue(processId, out detector))
            {
                return;
            }
            _processDetectors.Remove(processId);
            detector.Dispose();
            // If the disposed detector was the current one, another remaining detector takes over,
            // or null when none remain.
            if (_processInteractableElementDetector == detector)
            {
                _processInteractableElementDetector = _processDetectors.Values.LastOrDefault();
            }
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            lock (_interactors)
            {
                return _interactors == null ? null : _interactors.FirstOrDefault(t => t.Id == id);
            }
        }


        private IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangleInternal(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            // Blocks until the detector finishes. A detector must have been registered, because
            // _processInteractableElementDetector is used directly.
            var interactables = _processInteractableElementDetector.FindInteractorsAsync(searchRectangle).Result;
            if (interactables == null)
            {
                yield break;
            }

            // Drops elements whose root window is not one of the filtered explorer windows.
            foreach (var element in interactables.Where(t => windowHandles.Contains(t.RootWindowHandle)))
            {
                var item = CreateInteractor(element.Bounds, element.RootWindowHandle, element.Id.ToString());

                // Only elements with an activatable behavior are yielded; the rest are created and
                // discarded.
                if (element.Behaviors.Any(t => t is ActivatableBehaviorBase))
                {
                    item.AddBehavior(new ActivatableBehavior(false, true).WhenActivated(OnActivated));

                    yield return item;
                }

            }
        }

        private void OnActivated(string interactorId)
        {
            lock (_interactorsLock)
            {
                // Looks up only interactors from the most recent query, so ids from older results
                // are not found.
                var interactor = GetInteractorById(interactorId);
                if (interactor == null)
                {
                    return;
                }

                // Taps the centre of the interactor's bounds.
                _inputEmulationProvider.Touch.Tap(interactor.Bounds.Center);
            }
        }
    }
}
