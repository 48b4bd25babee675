/*
 * Finds Synaptics touchpads through the SynAPICtrl API and wraps each as an ITouchpadDevice
 * sharing one state machine and one event sink. Run connects any new devices and runs all known
 * ones; Halt halts them. A touchpad-added notice from the input naming service reconnects and,
 * while running, runs them again. One lock serializes these paths, so the handle dictionary is not
 * changed while it is walked. Devices are only added, keyed by handle, and all are disposed with
 * the service.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SYNCTRLLib;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.RawInput;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
	public class TouchpadService : RunnableBase, ITouchpadService
	{
		private readonly TouchPadStateMachine _touchPadStateMachine;
		private readonly ITouchpadEvents _touchpadEvents;
		private readonly InputNamingService _inputNamingService = new InputNamingService();
		private readonly Dictionary<int, ITouchpadDevice> _touchpads = new Dictionary<int, ITouchpadDevice>();
		private readonly object _runningStateLock = new object();

		public TouchpadService(TouchPadStateMachine touchPadStateMachine, ITouchpadEvents touchpadEvents)
			: base(null)
		{
			_touchPadStateMachine = touchPadStateMachine;
			_touchpadEvents = touchpadEvents;
			// Subscribed in the constructor, so a touchpad added before Run is only connected;
			// OnRun starts it later.
			_inputNamingService.TouchpadAdded += OnTouchpadAdded;
		}

		protected override string FeatureName { get { return "Touchpad service"; } }

		/// <summary>
		/// The first touchpad in dictionary order, or null when none was found.
		/// </summary>
		public ITouchpadDevice Device { get { return _touchpads.Values.FirstOrDefault(); } }
		public ITouchpadEvents Events { get { return _touchpadEvents; } }

		/// <summary>
		/// Failures are only logged; touchpads added earlier stay and the service keeps going.
		/// </summary>
		private void ConnectAny()
		{
			try
			{
				ConnectAnyInternal();
			}
			catch (Exception)
			{
				this.LogInfo("Could not connect to any touchpad. Using dummy touchpad");
			}
		}

		private static IEnumerable<int> ListSynapticTouchpads()
		{
			var foundDevices = new List<int>();
			try
			{
				var synAPICtrl = new SynAPICtrl();
				synAPICtrl.Initialize();
				synAPICtrl.Activate();

				// Each call passes the previous handle, starting at -1, and the loop stops when -1
				// comes back.
				var deviceHandle = -1;
				while (true)
				{
					deviceHandle = synAPICtrl.FindDevice(SynConnectionType.SE_ConnectionAny, SynDeviceType.SE_DeviceTouchPad,
					deviceHandle);
					if (deviceHandle == -1)
					{
						break;
					}
					foundDevices.Add(deviceHandle);
				}
				synAPICtrl.Deactivate();
			}
			catch (Exception ex)
			{
				// Handles found before an exception are still returned.
				LoggingService.LogInfo(typeof(TouchpadService), "Failed listing Synaptics devices: ", ex, null);
			}

			return foundDevices;
		}

		protected override Task OnRun()
		{
			lock (_runningStateLock)
			{
				ConnectAny();
				ForAllTouchpadsDo(x => x.Run());
			}
		    return Task.CompletedTask;
		}

		protected override Task OnHalt()
		{
			lock (_runningStateLock)
			{
				ForAllTouchpadsDo(x => x.Halt());
			}
		    return Task.CompletedTask;
		}

		/// <summary>
		/// A touchpad found while the service runs is started with it; those already running
		/// ignore the second Run.
		/// </summary>
		private void OnTouchpadAdded(object sender, EventArgs e)
		{
			lock (_runningStateLock)
			{
				ConnectAny();
				if (IsRunning)
				{
					ForAllTouchpadsDo(x => x.Run());
				}
			}
		}

		private void ForAllTouchpadsDo(Action<ITouchpadDevice> action)
		{
			foreach (var touchpad in _touchpads.Values)
			{
				action(touchpad);
			}
		}

		private void ConnectAnyInternal()
		{
			foreach (var handle in ListSynapticTouchpads())
			{
				// Known handles are skipped, so repeated connects add only new devices and never
				// hit a duplicate key.
				if (!_touchpads.ContainsKey(handle))
				{
					var synapticsTouchpad = new SynapticsTouchPad(handle, _touchPadStateMachine, _touchpadEvents);
					AddTouchpad(handle, synapticsTouchpad);
				}
			}

			this.LogDebug(String.Format("Found {0} synaptics touchpads", _touchpads.Count));
		}

		private void AddTouchpad(int handle, ITouchpadDevice synapticsTouchpad)
		{
			_touchpads.Add(handle, synapticsTouchpad);
		}

		protected override void DisposeManagedResources()
		{
			foreach (var touchpad in _touchpads.Values)
			{
				touchpad.Dispose();
			}
		}
	}
}
