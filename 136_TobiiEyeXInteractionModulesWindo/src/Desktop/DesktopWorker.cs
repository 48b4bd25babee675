using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Automation;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Interop;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Desktop
{
    /// <summary>
    /// Reads the desktop's icons (the list view under Progman, or under a WorkerW window while a wallpaper
    /// slideshow is on) through UI Automation and makes them activatable interactors.
    /// </summary>
    internal class DesktopWorker
    {
        /// <summary>
        /// Icons are read again at most this often while the desktop is queried.
        /// </summary>
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(1);

        private readonly User32Facade _user32;
        private readonly CacheRequest _cacheRequest = new CacheRequest();
        private readonly object _lock = new object();
        private List<WindowsCoreInteractor> _icons = new List<WindowsCoreInteractor>();
        private DateTime _readTime = DateTime.MinValue;

        public DesktopWorker(User32Facade user32)
        {
            _user32 = user32;
            _cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);
        }

        /// <summary>
        /// The desktop's icon list view, or zero when it cannot be found.
        /// </summary>
        public IntPtr FindDesktopListView()
        {
            var defView = _user32.FindWindowEx(_user32.FindWindow("Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null);
            var workerW = IntPtr.Zero;
            while (defView == IntPtr.Zero && (workerW = _user32.FindWindowEx(IntPtr.Zero, workerW, "WorkerW", null)) != IntPtr.Zero)
            {
                defView = _user32.FindWindowEx(workerW, IntPtr.Zero, "SHELLDLL_DefView", null);
            }

            return defView == IntPtr.Zero ? IntPtr.Zero : _user32.FindWindowEx(defView, IntPtr.Zero, "SysListView32", null);
        }

        public List<WindowsCoreInteractor> GetInteractors(WindowInteractorAgent agent, IntPtr listViewHandle)
        {
            lock (_lock)
            {
                if (DateTime.UtcNow - _readTime < RefreshInterval)
                {
                    return _icons;
                }

                _readTime = DateTime.UtcNow;
                var listView = AutomationElementWrapper.FromHandle(listViewHandle);
                if (listView == null)
                {
                    return _icons = new List<WindowsCoreInteractor>();
                }

                _icons = listView.FindAllWithCaching(TreeScope.Children,
                        new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.ListItem), _cacheRequest)
                    .Cast<AutomationElementWrapper>()
                    .Select(icon =>
                    {
                        var interactor = agent.CreateInteractor(new Rectangle(icon.Cached.BoundingRectangle), listViewHandle, string.Join("-", icon.GetRuntimeId()), icon);
                        interactor.AddBehavior(new ActivatableBehavior());
                        return interactor;
                    })
                    .ToList();
                return _icons;
            }
        }
    }
}
