/*
 * Hides the mouse cursor while at least one registered client asks for it and shows it again
 * otherwise. Clients are kept in a locked list. Registering, unregistering, a client's
 * ConcealMouseChanged event and starting the runnable all lead to one recompute. That recompute
 * conceals when any client's ConcealMouse is true and restores when none is. Nothing changes while
 * the manager is not running, and halting restores the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;

using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public class CursorConcealManager : RunnableBase, ICursorConcealManager
    {
        private readonly MouseCursorConcealer _concealer;
        private readonly DesktopManager _desktopManager;
        private readonly User32Facade _user32;
        private readonly IStatisticsRecorder _statisticsRecorder;
        protected override string FeatureName => "Cursor conceal manager";

        private readonly List<IConcealMouse> _concealClients = new List<IConcealMouse>();

        private readonly object _lock = new object();

        public CursorConcealManager(MouseCursorConcealer mouseCursorConcealer, DesktopManager desktopManager, User32Facade user32, IStatisticsRecorder statisticsRecorder)
            : base(null)
        {
            _concealer = mouseCursorConcealer;
            _desktopManager = desktopManager;
            _user32 = user32;
            _statisticsRecorder = statisticsRecorder;
        }

        /// <summary>
        /// True when the concealer's static flag says the cursor is hidden. Otherwise it asks for
        /// the system cursor info and treats a clear lowest flag bit as hidden, so a cursor hidden
        /// by other means is also reported.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                if (MouseCursorConcealer.IsMouseCursorHidden)
                {
                    return true;
                }

                var pci = new User32Facade.CURSORINFO();
                pci.cbSize = Marshal.SizeOf(typeof(User32Facade.CURSORINFO));
                _user32.GetCursorInfo(out pci);
                return (pci.flags & 1) != 1;
            }
        }

        /// <summary>
        /// The client is added and subscribed before the recompute, so its current ConcealMouse
        /// value takes effect at once. Adding the same client twice keeps two entries and two
        /// subscriptions, and Unregister removes one of each.
        /// </summary>
        public void Register(IConcealMouse client)
        {
            lock (_lock)
            {
                _concealClients.Add(client);
            }

            client.ConcealMouseChanged += OnClientConcealMouseChanged;

            UpdateConcealStatus();
        }

        public void Unregister(IConcealMouse client)
        {
            lock (_lock)
            {
                _concealClients.Remove(client);
            }

            client.ConcealMouseChanged -= OnClientConcealMouseChanged;

            UpdateConcealStatus();
        }

        protected override void OnRun()
        {
            UpdateConcealStatus();
        }

        protected override void OnHalt()
        {
            lock (_lock)
            {
                Restore();
            }
        }

        private void OnClientConcealMouseChanged(object sender, EventArgs e)
        {
            UpdateConcealStatus();
        }

        private void UpdateConcealStatus()
        {
            lock (_lock)
            {
                // Before OnRun nothing changes, and the recompute in OnRun picks up any requests
                // made in the meantime.
                if (!IsRunning)
                {
                    return;
                }

                // ToList snapshots the matching clients, so the log loop below reads the same set
                // that caused the conceal.
                var concealed = _concealClients.Where(x => x.ConcealMouse).ToList();
                if (concealed.Any())
                {
                    OnConceal();

                    foreach (var runningClient in concealed)
                    {
                        this.LogInfo($"The mouse was concealed by: {runningClient.Name}");
                    }
                }
                else
                {
                    // Restore runs on every recompute that finds no concealing client, even when
                    // the cursor was never concealed.
                    Restore();
                }
            }
        }

        private void OnConceal()
        {
            // If we use the conceal command when the window manager desktop is not active, it might crash and/or have no effect.
            // Also, we have not been able to restore the cursor from a desktop without the window manager.
            if (!_desktopManager.IsDefaultDesktopActive())
            {
                return;
            }

            _concealer.ConcealCursor();
        }

        private void Restore()
        {
            _concealer.RestoreMouseCursor();
        }
    }
}
