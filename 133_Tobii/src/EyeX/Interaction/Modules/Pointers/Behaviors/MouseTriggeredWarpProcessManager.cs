using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Mouse;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// Carries out the warps the pointer behaviors ask for. Registered processes are asked for a target, highest
    /// priority first, when the user moves the mouse; the first valid target is warped to. A request made while a
    /// mouse button is held (and not allowed then) waits for the buttons to be released.
    /// </summary>
    public sealed class MouseTriggeredWarpProcessManager : DisposableBase, IMouseTriggeredWarpProcessManager
    {
        private readonly ICursorWarper _cursorWarper;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IMouse _mouse;
        private readonly object _lock = new object();
        private readonly List<KeyValuePair<int, Func<CursorWarpTarget>>> _processes = new List<KeyValuePair<int, Func<CursorWarpTarget>>>();
        private readonly HashSet<MouseButton> _heldButtons = new HashSet<MouseButton>();
        private CursorWarpTarget? _pendingTarget;
        private bool _pendingRequireDifferentScreens;

        public MouseTriggeredWarpProcessManager(IMouseFactory mouseFactory, ICursorWarper cursorWarper, ICursorPositionManager cursorPositionManager)
        {
            _cursorWarper = cursorWarper;
            _cursorPositionManager = cursorPositionManager;
            // Raw events only: the moves the warps themselves make must not trigger further warps.
            _mouse = mouseFactory.Create(EventSourceType.Raw);
        }

        public bool IsMouseButtonHeld
        {
            get
            {
                lock (_lock)
                {
                    return _heldButtons.Count > 0;
                }
            }
        }

        public void RegisterMouseTriggeredWarpProcess(int priority, Func<CursorWarpTarget> callback)
        {
            lock (_lock)
            {
                if (_processes.Count == 0)
                {
                    _mouse.MouseMove += OnMouseMove;
                    _mouse.MouseDown += OnMouseDown;
                    _mouse.MouseUp += OnMouseUp;
                    _mouse.Register();
                }
                // Kept in descending priority order (stable), so mouse moves need not sort.
                _processes.Insert(_processes.FindLastIndex(p => p.Key >= priority) + 1, new KeyValuePair<int, Func<CursorWarpTarget>>(priority, callback));
            }
        }

        public void UnRegisterMouseTriggeredWarpProcess(Func<CursorWarpTarget> callback)
        {
            lock (_lock)
            {
                if (_processes.RemoveAll(p => p.Value == callback) > 0 && _processes.Count == 0)
                {
                    _mouse.Unregister();
                    _mouse.MouseMove -= OnMouseMove;
                    _mouse.MouseDown -= OnMouseDown;
                    _mouse.MouseUp -= OnMouseUp;
                    _heldButtons.Clear();
                    _pendingTarget = null;
                }
            }
        }

        public void RequestWarpTo(CursorWarpTarget warpTarget, bool requireDifferentScreens = true, bool allowMouseDown = false)
        {
            if (!warpTarget.IsValid)
            {
                return;
            }

            lock (_lock)
            {
                if (!allowMouseDown && _heldButtons.Count > 0)
                {
                    _pendingTarget = warpTarget;
                    _pendingRequireDifferentScreens = requireDifferentScreens;
                    return;
                }
            }

            Warp(warpTarget, requireDifferentScreens);
        }

        private bool Warp(CursorWarpTarget warpTarget, bool requireDifferentScreens)
        {
            var cursorPosition = _cursorPositionManager.CurrentPosition;
            if (!cursorPosition.HasValue || !warpTarget.CursorArea.Contains(cursorPosition.Value))
            {
                return false;
            }

            this.LogDebug($"Warping to {warpTarget}");
            return _cursorWarper.WarpTo((System.Windows.Point)warpTarget.Target, warpTarget.Bounds, warpTarget.RelaxedBounds, requireDifferentScreens);
        }

        private void OnMouseMove(object sender, MouseMoveEventArgs e)
        {
            if (IsMouseButtonHeld || _cursorWarper.HasRecentlyWarped())
            {
                return;
            }

            List<Func<CursorWarpTarget>> processes;
            lock (_lock)
            {
                processes = _processes.Select(p => p.Value).ToList();
            }

            foreach (var process in processes)
            {
                var target = process();
                if (target.IsValid && Warp(target, false))
                {
                    return;
                }
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            lock (_lock)
            {
                _heldButtons.Add(e.Data.Button);
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            CursorWarpTarget? pending = null;
            lock (_lock)
            {
                _heldButtons.Remove(e.Data.Button);
                if (_heldButtons.Count == 0)
                {
                    pending = _pendingTarget;
                    _pendingTarget = null;
                }
            }

            if (pending.HasValue)
            {
                Warp(pending.Value, _pendingRequireDifferentScreens);
            }
        }

        protected override void DisposeManagedResources()
        {
            _mouse.Unregister();
        }
    }
}
