/*
 * Drives one Synaptics touchpad, chosen by its handle, through the Synaptics API controls. Startup
 * and shutdown are queued onto a dedicated dispatcher thread. Startup reads the device geometry
 * and capabilities, turns on grouped multi-finger packets and then applies the acquire vote.
 * Registered acquirers decide that vote: the pad is acquired while at least one of them is running
 * and asks for it. Each packet group is loaded from the device and turned into a FingerGroup on
 * the touchpad thread. It then goes to the touchpad events, the state machine and Rx subscribers,
 * in that order. The gesture, tap and button setters need initialization to have created the
 * device control first.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using SYNCTRLLib;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Modules.TouchPad.CWrapper;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public partial class SynapticsTouchPad : RunnableBase, ISynapticsTouchpadDevice
    {
        private const double StaleTimestampThreshold = 50.0;
        /// <summary>
        /// ushort.MaxValue is 65535, which has the low 16 bits set; it is written to turn gestures
        /// on, and its complement masks them off.
        /// </summary>
        private const int MultiFingerGesturesInitialValue = ushort.MaxValue;

        /// <summary>
        /// Static, so every instance shares one API control, which InitializeSynApiCtrl creates
        /// only once.
        /// </summary>
        private static SynAPICtrl _synApiCtrl;

        private readonly int _handle;

        /// <summary>
        /// Guarded by _acquireLock; the set keeps RegisterAcquirer from hooking the same acquirer's
        /// events twice.
        /// </summary>
        private readonly HashSet<IAcquireTouchPad> _acquirers = new HashSet<IAcquireTouchPad>();
        private readonly object _acquireLock = new object();
        private readonly Timestamper _timestamper = new Timestamper();

        private readonly TouchPadStateMachine _touchPadStateMachine;
        private readonly DispatcherWorkerThread _touchPadThread;

        private readonly TimestampedVector2[] _lastTimestampedPositions;
        private readonly Subject<FingerGroup> _subject;
        private readonly ITouchpadEvents _touchpadEvents;

        /// <summary>
        /// Assigned only in InitializeTouchpad, so it stays null until OnRun's queued work has run,
        /// and the Turn* methods need that first.
        /// </summary>
        private SynDeviceCtrl _deviceCtrl;
        private SynGroupCtrl _groupCtrl;
        /// <summary>
        /// Lets AcquireTouchpad skip repeat calls and lets UpdateAcquireState unacquire only when
        /// the pad is held.
        /// </summary>
        private bool _acquired;
        private int _numOfFingersSupported;
        /// <summary>
        /// Holds the driver's two-finger tap action while this class has it turned off; null means
        /// no value is saved.
        /// </summary>
        private int? _old2FingerTapActionValue;
        private TouchpadGeometryHelper _touchpadGeometryHelper;
        private bool _touchPadSupportsMultiFinger;
        private bool _isPs2Touchpad;

        public SynapticsTouchPad(int handle, TouchPadStateMachine touchPadStateMachine, ITouchpadEvents touchpadEvents) : base(null)
        {
            _handle = handle;
            _touchPadStateMachine = touchPadStateMachine;
            // Device setup, acquire changes, halting and finger processing are all queued onto
            // this one thread, so they run one after another.
            _touchPadThread = new DispatcherWorkerThread("Touchpad thread");
            _lastTimestampedPositions = Enumerable.Range(0, 5).Select(_ => new TimestampedVector2(Vector2.Zero, 0)).ToArray();
            _touchpadEvents = touchpadEvents;
            _subject = new Subject<FingerGroup>();
        }

        protected override string FeatureName
        {
            get { return "Synaptics touch pad"; }
        }

        public bool Connected
        {
            get { return true; }
        }

        public int TouchPadDriverVersion { get; private set; }

        public bool TouchPadSupportsMultiFinger
        {
            get
            {
                return _touchPadSupportsMultiFinger;
            }
            set
            {
                // The event fires only on a real change; setting the same value raises nothing.
                if (_touchPadSupportsMultiFinger == value)
                {
                    return;
                }

                _touchPadSupportsMultiFinger = value;
                TouchPadMultiFingerSupportChanged(this, new GenericEventArgs<bool>(value));
            }
        }

        public bool IsScrollDirectionReversed { get; private set; }

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event EventHandler<int> ErrorEvent = (a, b) => { };
        public event EventHandler<GenericEventArgs<bool>> TouchPadMultiFingerSupportChanged = (a, b) => { };

        /// <summary>
        /// Callbacks run on the touchpad thread, because HandleFingerData calls OnNext from work
        /// queued there; disposing the result ends the subscription.
        /// </summary>
        public IDisposable Subscribe(Action<FingerGroup> callback)
        {
            return _subject.Subscribe(callback);
        }

        public void ConnectAny()
        {
        }

        public void RegisterAcquirer(IAcquireTouchPad touchPadAcquirer)
        {
            lock (_acquireLock)
            {
                // Duplicates return early, so the handler below is never attached twice for the
                // same acquirer.
                if (_acquirers.Contains(touchPadAcquirer))
                {
                    return;
                }

                _acquirers.Add(touchPadAcquirer);

                // A change in either the acquirer's wish or its running state sends it back
                // through the same vote.
                touchPadAcquirer.AcquireTouchPadChanged += OnAcquireTouchPadChanged;
                touchPadAcquirer.IsRunningChanged += OnAcquireTouchPadChanged;
            }
        }

        public void TurnAcquireGesturesOff()
        {
            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_AcquireUnacquireGestures, 0);
        }

        public void TurnAcquireGesturesOn()
        {
            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_AcquireUnacquireGestures, 1);
        }

        public void TurnOffOriginalTwoFingerTapAction()
        {
            // Saving only once keeps a second call from overwriting the stored original with the 0
            // written below.
            if (_old2FingerTapActionValue != null)
            {
                return;
            }

            _old2FingerTapActionValue = _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_2FingerTapAction);
            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_2FingerTapAction, 0);
        }

        public void TurnOnOriginalTwoFingerTapAction()
        {
            if (_old2FingerTapActionValue == null)
            {
                return;
            }

            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_2FingerTapAction, _old2FingerTapActionValue.Value);
            // Clearing after the restore lets a later turn-off save the current value afresh.
            _old2FingerTapActionValue = null;
        }

        public void TurnOnGestureRecognition()
        {
            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_MultiFingerGestures, MultiFingerGesturesInitialValue);
        }

        /// <summary>
        /// Reads the current value and writes it back with the gesture bits cleared.
        /// </summary>
        public void TurnOffGestureRecognition()
        {
            // Only the low 16 bits are cleared; for example, a stored 0x1FFFF is written back as
            // 0x10000.
            var oldValue = _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_MultiFingerGestures);
            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_MultiFingerGestures, oldValue & ~MultiFingerGesturesInitialValue);
        }

        public void TurnOnButtons()
        {
            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_1FingerPressButtonAction, 1);
            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_2FingerPressButtonAction, 2);
        }

        public void TurnOffButtons()
        {
            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_1FingerPressButtonAction, 0);
            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_2FingerPressButtonAction, 0);
        }

        /// <summary>
        /// Returns the connection-type check made in RunTouchPadInitialization; it is false until
        /// that has run.
        /// </summary>
        public bool IsPoorQualityTouchpad()
        {
            return _isPs2Touchpad;
        }

        protected override Task OnHalt()
        {
            this.LogDebug("SynapticsTouchPad OnHalt");

            // The work is queued, not awaited, so the returned task completes before the handler
            // is removed and the pad is released.
            _touchPadThread.InvokeAsync(delegate
            {
                if (_deviceCtrl != null)
                {
                    RemoveOnPacketEventHandler();
                }

                // Unacquire runs under the same lock as UpdateAcquireState, and it is skipped if
                // initialization never created a device control.
                lock (_acquireLock)
                {
                    if (_deviceCtrl != null)
                    {
                        UnacquireTouchpad();
                    }
                }
            });
            return Task.CompletedTask;
        }

        protected override Task OnRun()
        {
            this.LogDebug("SynapticsTouchPad OnRun");

            // Initialization exceptions are logged and swallowed here, so a failed start leaves
            // the pad unacquired and OnRun still completes.
            _touchPadThread.InvokeAsync(delegate
            {
                try
                {
                    if (RunTouchPadInitialization())
                    {
                        // Applies the current vote once the device exists; an acquirer that asked
                        // before this point would otherwise wait for its next change event.
                        UpdateAcquireState();
                    }
                    else
                    {
                        this.LogInfo("Touchpad does not support multiple fingers");
                    }
                }
                catch (Exception e)
                {
                    this.LogError("Error initializing touchpad", e);
                }
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Order matters: the API control must exist before the driver version is read, and the
        /// device control before the geometry, capability and log reads. The API control is
        /// deactivated once those reads are done. The method returns false, with group reporting
        /// left off, when packet group processing does not read as 1.
        /// </summary>
        private bool RunTouchPadInitialization()
        {
            InitializeSynApiCtrl();
            TouchPadDriverVersion = _synApiCtrl.GetLongProperty(SynAPIProperty.SP_DriverVersion);
            InitializeTouchpad();
            // Sensor bounds are passed as X low, X high, Y low, Y high, which matches the helper's
            // minX, maxX, minY, maxY order.
            _touchpadGeometryHelper = new TouchpadGeometryHelper(_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_XLoSensor), _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_XHiSensor), _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_YLoSensor), _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_YHiSensor));
            _touchpadEvents.DeviceAspectRatio = _touchpadGeometryHelper.AspectRatio;

            // Read once at initialization; IsPoorQualityTouchpad reports this value.
            _isPs2Touchpad = _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_ConnectionType) == 2;

            LogTouchPadInformation();

            _synApiCtrl.Deactivate();

            if (_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_HasPacketGroupProcessing) != 1)
            {
                return false;
            }

            _deviceCtrl.SetLongProperty(SynDeviceProperty.SP_IsGroupReportEnabled, 1);
            // Only the bit with value 64 of the two-finger vertical scrolling flags sets this
            // property; other bits are ignored.
            IsScrollDirectionReversed = (_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_2FVerticalScrollingFlags) & 64) != 0;
            
            return true;
        }

        private void OnAcquireTouchPadChanged(object sender, EventArgs e)
        {
            // Ignored while not running, since OnRun applies the vote itself after initialization.
            if (!IsRunning)
            {
                return;
            }

            // Queued so that the vote is evaluated on the same thread that does all other device
            // access.
            _touchPadThread.InvokeAsync(UpdateAcquireState);
        }

        private void UpdateAcquireState()
        {
            lock (_acquireLock)
            {
                // An acquirer counts only when it is both running and asking, and one such
                // acquirer is enough to acquire.
                var shouldAcquireTouchpad = _acquirers
                    .Where(x => x.IsRunning && x.AcquireTouchPad)
                    .ToArray();

                if (shouldAcquireTouchpad.Any())
                {
                    this.LogDebug("Touchpad is acquired by the following classes:\r\n" + string.Join<IAcquireTouchPad>("\r\n\t", shouldAcquireTouchpad));

                    AcquireTouchpad();
                }
                else
                {
                    // Unacquire is called only when the pad is held, so repeated empty votes make
                    // no device calls.
                    if (_acquired)
                    {
                        UnacquireTouchpad();
                    }
                }
            }
        }

        private void AcquireTouchpad()
        {
            if (_acquired)
            {
                return;
            }

            // The flag is set before Acquire is called; an UnauthorizedAccessException is logged
            // at info level and not rethrown, and other exceptions propagate.
            _acquired = true;

            try
            {
                _deviceCtrl.Acquire(0);
                this.LogDebug("Acquired touchpad");
            }
            catch (UnauthorizedAccessException ex)
            {
                this.LogInfo("Exception trying to acquire touchpad: ", ex);
            }
        }

        private void UnacquireTouchpad()
        {
            // The flag is cleared first, so even after a failed Unacquire a later vote will call
            // Acquire again.
            _acquired = false;
            try
            {
                _deviceCtrl.Unacquire();
                this.LogDebug("Unacquired touchpad");
            }
            catch (UnauthorizedAccessException ex)
            {
                this.LogInfo("Exception trying to unacquire touchpad: ", ex);
            }
        }

        private void LogTouchPadInformation()
        {
            // Side effect: this is where the maximum reported finger count is stored.
            _numOfFingersSupported = _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_NumMaxReportedFingers);

            Exception exception = null;

            var sb = new System.Text.StringBuilder();

            sb.AppendLine("Touchpad API information:");
            sb.AppendLine("    SP_DriverVersion: " + ToVersionString(_synApiCtrl.GetLongProperty(SynAPIProperty.SP_DriverVersion)));
            sb.AppendLine("    SP_RequiredDriverVersion: " + ToVersionString(_synApiCtrl.GetLongProperty(SynAPIProperty.SP_RequiredDriverVersion)));
            sb.AppendLine("    SP_SynComDllVersion: " + ToVersionString(_synApiCtrl.GetLongProperty(SynAPIProperty.SP_Version)));
            sb.AppendLine("    SP_Version: " + ToVersionString(_synApiCtrl.GetLongProperty(SynAPIProperty.SP_Version)));
            sb.AppendLine();
            sb.AppendLine("Touchpad device information:");
            sb.AppendLine($"    SP_SensorType: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_SensorType)}");
            sb.AppendLine($"    SP_DeviceType: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_DeviceType)}");
            sb.AppendLine($"    SP_DeviceStatus: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_DeviceStatus)}");
            sb.AppendLine($"    SP_ConnectionType: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_ConnectionType)}");
            sb.AppendLine($"    SP_HasMultiFingerReport: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_HasMultiFingerReport)}");
            sb.AppendLine($"    SP_IsMultiFingerCapable: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_IsMultiFingerCapable)}");
            sb.AppendLine($"    SP_NumMaxReportedFingers: {_numOfFingersSupported}");
            sb.AppendLine($"    SP_HasPacketGroupProcessing: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_HasPacketGroupProcessing)}");
            sb.AppendLine($"    SP_HasMultiFingerPacketsGrouped: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_HasMultiFingerPacketsGrouped)}");
            sb.AppendLine($"    SP_IsHighReportRate: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_IsHighReportRate)}");
            sb.AppendLine($"    SP_IsLowReportRate: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_IsLowReportRate)}");
            sb.AppendLine($"    SP_IsTapEnabled: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_IsTapEnabled)}");
            sb.AppendLine($"    SP_ModelId: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_ModelId)}");
            sb.AppendLine($"    SP_Pid: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_Pid)}");
            sb.AppendLine($"    SP_ProductVersionNumber: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_ProductVersionNumber)}");
            sb.AppendLine("    SP_FWVersion: " + ToVersionString(_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_FWVersion)));
            sb.AppendLine($"    SP_ReportRate: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_ReportRate)}");
            sb.AppendLine($"    SP_NumForceSensors: {_deviceCtrl.GetLongProperty(SynDeviceProperty.SP_NumForceSensors)}");

            // The scrolling properties are read in their own try, so a failure there still logs
            // everything gathered above, with the exception attached.
            try
            {
                sb.AppendLine(
                    $"    SynDeviceProperty.SP_GlobalScrollingModes: { _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_GlobalScrollingModes)}");
                sb.AppendLine(
                    $"    SynDeviceProperty.SP_VerticalScrollingFlags: { _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_VerticalScrollingFlags)}");
                sb.AppendLine(
                    $"    SynDeviceProperty.SP_HorizontalScrollingFlags: { _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_HorizontalScrollingFlags)}");
                sb.AppendLine(
                    $"    SynDeviceProperty.SP_2FVerticalScrollingFlags: { _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_2FVerticalScrollingFlags)}");
                sb.AppendLine(
                    $"    SynDeviceProperty.SP_2FHorizontalScrollingFlags: { _deviceCtrl.GetLongProperty(SynDeviceProperty.SP_2FHorizontalScrollingFlags)}");
            }
            catch (Exception e)
            {
                sb.AppendLine($"    SynDeviceProperty info might not have been logged due to crash: {e.Message}");
                exception = e;
            }

            this.LogInfo(sb.ToString(), exception);
        }

        private static string ToVersionString(int version)
        {
            var b1 = (byte)(version >> 24);
            var b2 = (byte)(version >> 16);
            var b3 = (byte)(version >> 8);
            var b4 = (byte)version;

            return $"{b1}.{b2}.{b3}.{b4}";
        }

        private static void InitializeSynApiCtrl()
        {
            // Created and activated only on first use; later calls from any instance reuse the
            // static control in whatever state it is in.
            if (_synApiCtrl == null)
            {
                _synApiCtrl = new SynAPICtrl();
                _synApiCtrl.Initialize();
                _synApiCtrl.Activate();
            }
        }

        private void InitializeTouchpad()
        {
            // On re-initialization the handler is taken off the old device control before that
            // control is replaced.
            if (_deviceCtrl != null)
            {
                RemoveOnPacketEventHandler();
            }

            _deviceCtrl = new SynDeviceCtrl();
            _groupCtrl = new SynGroupCtrl();
            // Select binds the new control to this instance's handle before the packet handler is
            // attached and the control is activated.
            _deviceCtrl.Select(_handle);

            AddOnPacketEventHandler();

            _deviceCtrl.Activate();
        }

        private void OnPacketMultipleFingers()
        {
            try
            {
                // LoadGroup fills _groupCtrl on the calling thread; only the conversion and
                // dispatch below are queued onto the touchpad thread.
                _deviceCtrl.LoadGroup(_groupCtrl);
            }
            catch (Exception e)
            {
                this.LogWarning("Error while loading packet from device", e);
                // When a load fails, the group is dropped and ErrorEvent reports code 1.
                ErrorEvent(this, 1);
                return;
            }

            _touchPadThread.InvokeAsync(
                () =>
                {
                    var fingers = SavePackageMultipleFingers();
                    HandleFingerData(fingers);
                });
        }

        private void HandleFingerData(FingerGroup fingers)
        {
            // The touchpad events get only the first finger's finger state and button state.
            _touchpadEvents.UpdateFingerAndButton(fingers.FirstFinger.FingerState, fingers.FirstFinger.ButtonState);

            // The state machine sees every group, whether or not any finger moved.
            _touchPadStateMachine.Update(fingers);

            // A moved event needs at least one finger down and a nonzero delta, so a lifted or
            // still finger raises none.
            if (fingers.AnyFingerDown && fingers.AnyFingerHasNonZeroDelta)
            {
                _touchpadEvents.RaiseMovedEvent(fingers);
            }

            // Subscribers get the group last, after the events and the state machine have been
            // updated.
            _subject.OnNext(fingers);
        }
    }
}
