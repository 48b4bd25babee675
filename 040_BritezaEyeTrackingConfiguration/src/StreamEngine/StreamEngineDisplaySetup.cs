/*
 * Keeps an eye tracker's display setup in the stream engine in step with a Windows display. The
 * constructor caches the wrapper's native handle and device information, refreshes them on every
 * connection change, and follows the screen provider's device name, raising DisplayChanged when
 * that name changes. The public Apply resolves a display by device name, stamps the given physical
 * size on it and passes it on. ApplyDisplayConfiguration then reads the tracker's geometry
 * mounting, overwrites its external offset, calculates a display area, and writes that area and a
 * display ID before caching the display. ExtractDisplayFromEyeTracker goes the other way, matching
 * the tracker's stored display ID to an enumerated display.
 */
namespace Briteza.EyeTracking.Configuration.StreamEngine
{
    using System;
    using System.Linq;
    using System.Windows;
    using Common.Devices.Screen;
    using Common.Extensions;
    using Common.Logging;
    using Common.Models.Displays;
    using Common.Utils;
    using Briteza.Shared.Common.Utilities;
    using Core.EyeTracker.DeviceInformation;
    using Core.EyeTracker.StreamEngine;
    using Core.Utils.Exceptions.Storage;
    using Core.Utils.Extensions;
    using DisplaySetup;
    using Managers;
    using Tobii.StreamEngine;
    using Tobii.StreamEngine.Net;
    using ConnectionChangedEventArgs = Core.EyeTracker.ConnectionChangedEventArgs;

    /// <summary>
    /// Used for managing the display setup configuration against the stream engine.
    /// </summary>
    /// <seealso cref="DisposableBase"/>
    /// <seealso cref="IDisplaySetup"/>
    internal class StreamEngineDisplaySetup : DisposableBase, IDisplaySetup
    {
        /// <summary>
        /// Tag passed to every logging call in this class.
        /// </summary>
        private const string ClassId = nameof(StreamEngineDisplaySetup);

        private readonly ILog _log;

        /// <summary>
        /// Guaranteed non-null after construction, because the constructor throws
        /// ArgumentNullException otherwise.
        /// </summary>
        private readonly IStreamEngineEyeTracker _eyeTracker;
        /// <summary>
        /// Not null-checked; the constructor dereferences it at once, so a null provider fails
        /// there.
        /// </summary>
        private readonly IScreenProvider _screenProvider;

        // Lock object for the eye tracked display object as it can be accessed from different thread.
        private readonly object _eyeTrackedDisplayLock = new object();
        /// <summary>
        /// Last display successfully written to the tracker, or null until an apply succeeds; it is
        /// what DisplayChanged reports.
        /// </summary>
        private Display _eyeTrackedDisplay;
        /// <summary>
        /// Native handle cached from the wrapper and replaced on each connection change; null makes
        /// IsConnected false and blocks applying.
        /// </summary>
        private IEyeTracker _nativeEyeTracker;
        /// <summary>
        /// Cached device information whose serial number is the fallback when Apply gets no serial.
        /// </summary>
        private ITobiiEyeTrackerDeviceInformation _deviceInformation;
        /// <summary>
        /// Set from the constructor and from screen changes only through the private setter, so
        /// DisplayChanged fires on real changes.
        /// </summary>
        private string _deviceName;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamEngineDisplaySetup"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">If <paramref name="streamEngineEyeTracker"/> was null.</exception>
        internal StreamEngineDisplaySetup(ILog log, IStreamEngineEyeTracker streamEngineEyeTracker, IScreenProvider eyeTrackedScreenProvider)
        {
            _log = log;
            _log.TraceCallerData(ClassId);

            _eyeTracker = streamEngineEyeTracker ?? throw new ArgumentNullException(nameof(streamEngineEyeTracker));
            _screenProvider = eyeTrackedScreenProvider;
            // Goes through the setter, but no handler can be attached yet, so no event is seen at
            // construction.
            DeviceName = _screenProvider.Screen.DeviceName;

            _nativeEyeTracker = _eyeTracker.NativeEyeTracker;
            _deviceInformation = _eyeTracker.DeviceInformation.AsTobiiEyeTrackerDeviceInformation();

            // Both subscriptions are removed in Dispose.
            _eyeTracker.ConnectionChanged += OnEyeTrackerConnectionChanged;
            _screenProvider.ScreenChanged += OnScreenProviderScreenChanged;
        }

        /// <inheritdoc/>
        public event EventHandler<DisplayChangedEventArgs> DisplayChanged;

        /// <inheritdoc/>
        public string DeviceName
        {
            get => _deviceName;

            private set
            {
                // Raising the same name twice fires the event once, because the comparison is
                // ordinal string equality.
                if (_deviceName != value)
                {
                    lock (_eyeTrackedDisplayLock)
                    {
                        _deviceName = value;
                    }
                    // The argument is the last applied display, not a display looked up for the
                    // new name, so it can describe the previous screen or be null.
                    DisplayChanged?.Invoke(this, new DisplayChangedEventArgs(_eyeTrackedDisplay));
                }
            }
        }

        private bool IsConnected => _nativeEyeTracker != null;

        private string EyeTrackerSerialNumber => _deviceInformation?.SerialNumber;

        /// <inheritdoc/>
        public void Apply(string deviceName, Size size, string eyeTrackerSerialNumber = null, Offset eyeTrackerOffset = default(Offset))
        {
            _log.InfoCallerData(ClassId, $"DeviceName='{deviceName}', Size='{size}', EyeTrackerSerialNumber='{eyeTrackerSerialNumber}', Offset='{eyeTrackerOffset}'");

            // When the extension reports the caller's serial as whitespace, the cached device's
            // serial is used instead, which is null without device information.
            if (eyeTrackerSerialNumber.IsWhitespace())
            {
                eyeTrackerSerialNumber = EyeTrackerSerialNumber;
            }

            // A name with no matching display stops here with EyeTrackingException before anything
            // touches the tracker.
            var display = DisplayUtils.GetDisplay(deviceName);

            if (display == null)
            {
                _log.ErrorCallerData(ClassId, $"Display '{deviceName}' doesn't exists!");
                throw new EyeTrackingException($"Display '{deviceName}' doesn't exists!");
            }

            // This mutates the looked-up display. Its width and height become the display area
            // size given to the stream engine.
            display.PhysicalSize = size;
            var data = new DisplaySetupData
            {
                Display = display,
                EyeTrackerSerialNumber = eyeTrackerSerialNumber,
                Offset = eyeTrackerOffset
            };

            // Exceptions from the stream engine steps are logged with their message and rethrown
            // unchanged, keeping the original stack.
            try
            {
                Apply(data);
            }
            catch (Exception e)
            {
                _log.ErrorCallerData(
                    ClassId,
                    $"Exception occurred during applying display setup. Message='{e.Message}'.",
                    e);
                throw;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        /// <param name="disposeManaged">Whether to dispose managed resources or not.</param>
        protected override void Dispose(bool disposeManaged)
        {
            _log.DebugCallerData(ClassId);

            base.Dispose(disposeManaged);

            // Only the event subscriptions are released; the eye tracker and screen provider are
            // not disposed here, so the caller keeps ownership of them.
            if (_eyeTracker != null)
            {
                _eyeTracker.ConnectionChanged -= OnEyeTrackerConnectionChanged;
            }
            if (_screenProvider != null)
            {
                _screenProvider.ScreenChanged -= OnScreenProviderScreenChanged;
            }
        }

        /// <summary>
        /// Reads the display setup configuration from the stream engine.
        /// </summary>
        /// <returns>The display setup configuration read from the stream engine.</returns>
        private DisplaySetupData Read()
        {
            _log.DebugCallerData(ClassId);

            // Only Display is filled, so the serial number stays null and Offset stays at its zero
            // default.
            var display = ExtractDisplayFromEyeTracker();

            return new DisplaySetupData
            {
                Display = display
            };
        }

        /// <summary>
        /// Applies the display setup configuration to the stream engine.
        /// </summary>
        /// <param name="data">The display setup configuration to apply to the stream engine.</param>
        /// <exception cref="EyeTrackingException">If any interaction against the stream engine failed.</exception>
        private void Apply(DisplaySetupData data)
        {
            _log.DebugCallerData(ClassId, $"DisplaySetupData='{data}'");

            ApplyDisplayConfiguration(data.Display, data.Offset);
        }

        /// <summary>
        /// Applies a display configuration to the stream engine.
        /// </summary>
        /// <param name="display">The display configuration to apply for.</param>
        /// <exception cref="EyeTrackingException">If any interaction against the stream engine failed.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="display"/> was null.</exception>
        private void ApplyDisplayConfiguration(
            Display display,
            Offset eyeTrackerOffset = default(Offset))
        {
            _log.DebugCallerData(ClassId, $"Display='{display}', Offset='{eyeTrackerOffset}'");

            // The connection check runs before the null-display check, so with no tracker even a
            // null display yields EyeTrackingException rather than ArgumentNullException.
            if (!IsConnected)
            {
                _log.InfoCallerData(ClassId, "Can't apply display configuration because there's no connected eye tracker!");
                throw new EyeTrackingException(tobii_error_t.TOBII_ERROR_NOT_AVAILABLE);
            }

            if (_eyeTracker == null)
            {
                _log.WarnCallerData(ClassId, "No eye tracker connection detected.");
                throw new EyeTrackingException(tobii_error_t.TOBII_ERROR_NOT_AVAILABLE);
            }
            if (display == null)
            {
                _log.ErrorCallerData(ClassId, "Provided display information was null!");
                throw new ArgumentNullException(nameof(display));
            }

            // The current mounting is read first so the fields the tracker reports are kept and
            // only the external offset below is replaced.
            var geometryMounting = default(tobii_geometry_mounting_t);
            var error = Interop.tobii_get_geometry_mounting(_nativeEyeTracker.Context, out geometryMounting);
            if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                _log.ErrorCallerData(ClassId, $"Error getting geometry mounting information from the stream engine - {error}.");
                throw new EyeTrackingException(error);
            }

            var displayArea = default(tobii_display_area_t);

            try
            {
                // The offset is narrowed to float per axis into the millimetre fields; for example
                // Offset(0, -12.5, 3) gives x=0, y=-12.5f, z=3.
                geometryMounting.external_offset_mm_xyz.x = (float) eyeTrackerOffset.X;
                geometryMounting.external_offset_mm_xyz.y = (float) eyeTrackerOffset.Y;
                geometryMounting.external_offset_mm_xyz.z = (float) eyeTrackerOffset.Z;
            }
            catch (Exception e)
            {
                _log.ErrorCallerData(ClassId, "Error occurred during changing geometry!", e);
                throw;
            }

            // Process-wide API context from the factory; a zero pointer means none exists and is
            // reported as an internal error.
            var x = EyeTrackerFactory.ApiContext;
            if (x == IntPtr.Zero)
            {
                throw new EyeTrackingException(tobii_error_t.TOBII_ERROR_INTERNAL);
            }

            // The display area is computed locally from the stamped physical size and the adjusted
            // mounting; nothing is written to the tracker until the next call.
            error = Interop.tobii_calculate_display_area_basic(
                x,
                (float) display.PhysicalSize.Width,
                (float) display.PhysicalSize.Height,
                0.00f,
                ref geometryMounting,
                ref displayArea);
            if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                _log.ErrorCallerData(ClassId, $"Error calculating the display area against the stream engine - {error}.");
                throw new EyeTrackingException(error);
            }

            // The first write to the device; from here a later failure leaves this area in place.
            error = Interop.tobii_set_display_area(_nativeEyeTracker.Context, ref displayArea);
            if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                _log.ErrorCallerData(ClassId, $"Error setting the display area against the stream engine - {error}.");
                throw new EyeTrackingException(error);
            }

            // If the ID is blank or setting it fails, the tracker keeps the new area while the
            // cached display stays as it was.
            var displayId = DisplayUtils.GenerateTobiiFormattedDisplayId(display);
            if (string.IsNullOrWhiteSpace(displayId))
            {
                var message = $"Failed to generate a proper display ID! [Display = {display}]";
                _log.ErrorCallerData(ClassId, message);
                throw new InvalidOperationException(message);
            }

            error = Interop.tobii_set_display_id(_nativeEyeTracker.Context, displayId);
            if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                _log.ErrorCallerData(ClassId, $"Error setting the display hardware id against the stream engine - {error}.");
                throw new EyeTrackingException(error);
            }

            // The cache changes only after every step succeeded, under the lock shared with the
            // DeviceName setter.
            lock (_eyeTrackedDisplayLock)
            {
                _eyeTrackedDisplay = display;
            }
        }

        /// <summary>
        /// Extracts the display information from the stream engine.
        /// </summary>
        /// <returns>The display configured on the eye tracker, or <c>null</c> if it could not be determined.</returns>
        private Display ExtractDisplayFromEyeTracker()
        {
            _log.TraceCallerData(ClassId);

            // Stays null on any error; exceptions are caught, logged as warnings and not rethrown.
            Display result = null;

            var monitorId = default(string);

            try
            {
                _log.DebugCallerData(ClassId, "Attempting to extract display from eye tracker.");

                var error = Interop.tobii_get_display_id(_nativeEyeTracker.Context, out monitorId);
                if (error == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    // Only the text before the first '#' is compared, ordinally, against each
                    // display's MonitorId; "ABC#1#2" matches MonitorId "ABC".
                    var monitorFriendlyName = monitorId?.Split('#').FirstOrDefault();
                    result = DisplayUtils.EnumerateDisplays()?.FirstOrDefault(display => string.Equals(display?.MonitorId, monitorFriendlyName, StringComparison.Ordinal));
                    if (result != null)
                    {
                        // Size is filled from the tracker only when the enumerated display has
                        // none, so a known size is never overwritten.
                        if (result.PhysicalSize == default(Size))
                        {
                            var width = 0.00;
                            var height = 0.00;
                            var displayArea = default(tobii_display_area_t);

                            error = Interop.tobii_get_display_area(_nativeEyeTracker.Context, out displayArea);
                            if (error == tobii_error_t.TOBII_ERROR_NO_ERROR)
                            {
                                // Width is the x span of the top edge and height the y span of the
                                // left edge; corners top-left (-260,160), top-right (260,160) and
                                // bottom-left (-260,-160) give 520 by 320.
                                width = displayArea.top_right_mm_xyz.x - displayArea.top_left_mm_xyz.x;
                                height = displayArea.top_left_mm_xyz.y - displayArea.bottom_left_mm_xyz.y;
                            }
                            else
                            {
                                _log.DebugCallerData(ClassId, $"Could not get display area, eye tracker might not have display configuration. Error = {error}");
                            }

                            // If the area could not be read this sets 0 by 0, which equals the
                            // default, so the next extraction queries the tracker again.
                            result.PhysicalSize = new Size(width, height);
                        }
                    }
                }
                else
                {
                    _log.DebugCallerData(ClassId, $"Could not get display hardware id, eye tracker might not have display configuration. Error = {error}");
                }
            }
            catch (Exception e)
            {
                _log.WarnCallerData(ClassId, "Failed to extract eye tracked display from eye tracker!", e);
            }

            return result;
        }

        /// <summary>
        /// Invoked when the eyetracker's connection state changes.
        /// </summary>
        /// <param name="sender">sender of the event.</param>
        /// <param name="e">eye tracker connection info.</param>
        private void OnEyeTrackerConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            _log.DebugCallerData(ClassId, $"Connected='{e.Connected}' DeviceInformation='{e.DeviceInformation}'");

            // State is re-read from the wrapper instead of taken from the event arguments, which
            // are only logged; IsConnected and the serial fallback follow the wrapper.
            _nativeEyeTracker = _eyeTracker.NativeEyeTracker;
            _deviceInformation = _eyeTracker.DeviceInformation.AsTobiiEyeTrackerDeviceInformation();
        }

        /// <summary>
        /// Invoked when the screen provider screen information changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event information</param>
        private void OnScreenProviderScreenChanged(object sender, ScreenChangedEventArgs e)
        {
            // Goes through the setter, so DisplayChanged fires only when the new name differs from
            // the current one.
            DeviceName = e.Screen.DeviceName;
        }
    }
}
