/*
 * Conceals or restores the mouse cursor based on what the registered clients ask for, using a
 * shared MouseCursorConcealer. Registering, unregistering, a client's ConcealMouseChanged event
 * and OnRun all call UpdateConcealStatus. Under one lock, that method conceals while any client
 * asks for it and restores otherwise. Updates that arrive while the runnable is not running are
 * ignored, so OnRun evaluates again once started, and OnHalt restores the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
  public class CursorConcealManager : RunnableBase, ICursorConcealManager
  {
    private readonly List<IConcealMouse> _concealClients = new List<IConcealMouse>();
    private readonly MouseCursorConcealer _concealer;
    private readonly object _lock = new object();
    private readonly DesktopManager _desktopManager;
    private readonly User32Facade _user32;
    private readonly IStatisticsRecorder _statisticsRecorder;

    protected override string FeatureName => "Cursor conceal manager";

    public CursorConcealManager(MouseCursorConcealer mouseCursorConcealer, DesktopManager desktopManager, User32Facade user32, IStatisticsRecorder statisticsRecorder)
      : base(null)
    {
      _concealer = mouseCursorConcealer;
      _desktopManager = desktopManager;
      _user32 = user32;
      _statisticsRecorder = statisticsRecorder;
    }

    /// <summary>
    /// Reports hidden when the concealer's static flag says so. Otherwise it asks Win32 through
    /// GetCursorInfo and counts the cursor as hidden whenever the showing bit (1) in flags is
    /// clear, so a cursor hidden some other way also counts.
    /// </summary>
    public bool IsHidden
    {
      get
      {
        if (MouseCursorConcealer.IsMouseCursorHidden)
          return true;

        User32Facade.CURSORINFO pci = new User32Facade.CURSORINFO();
        pci.cbSize = Marshal.SizeOf(typeof(User32Facade.CURSORINFO));
        _user32.GetCursorInfo(out pci);
        return (pci.flags & 1) != 1;
      }
    }

    public void Register(IConcealMouse client)
    {
      lock (_lock)
      {
        _concealClients.Add(client);
      }

      // The handler is attached after the list add, so a change event only arrives for a client
      // already in the list; the immediate update applies the new client's current wish.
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

    protected override Task OnRun()
    {
      UpdateConcealStatus();
      return Task.CompletedTask;
    }

    protected override Task OnHalt()
    {
      lock (_lock)
      {
        Restore();
      }

      return Task.CompletedTask;
    }

    private void OnClientConcealMouseChanged(object sender, EventArgs e)
    {
      UpdateConcealStatus();
    }

    private void UpdateConcealStatus()
    {
      lock (_lock)
      {
        if (!IsRunning)
          return;

        // Snapshot of the clients that want concealment; one is enough. Each of them is logged on
        // every update, not only when the state changes.
        var clients = _concealClients.Where(x => x.ConcealMouse).ToList();
        if (clients.Any())
        {
          OnConceal();
          foreach (var client in clients)
            this.LogInfo("The mouse was concealed by: " + client.Name);
        }
        else
        {
          Restore();
        }
      }
    }

    private void OnConceal()
    {
      // If the desktop manager reports that the default desktop is not active, nothing is
      // concealed, and the cursor is left as it was rather than restored.
      if (!_desktopManager.IsDefaultDesktopActive())
        return;

      _concealer.ConcealCursor();
    }

    private void Restore()
    {
      _concealer.RestoreMouseCursor();
    }
  }
}
