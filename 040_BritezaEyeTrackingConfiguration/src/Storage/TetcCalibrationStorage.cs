namespace Briteza.EyeTracking.Configuration.Storage
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using Common.Logging;
    using Common.Utils;
    using Briteza.Shared.Common.Utilities;
    using Core.Utils.Extensions;
    using Core.Utils.Tetc;

    /// <summary>
    /// Used for storing calibration data against TETC.
    /// </summary>
    /// <seealso cref="DisposableBase"/>
    /// <seealso cref="ICalibrationStorage"/>
    internal class TetcCalibrationStorage : DisposableBase, ICalibrationStorage
    {
        private const string ClassId = nameof(TetcCalibrationStorage);

        private readonly ILog _log;
        /// <summary>
        /// Disposed and cleared in Dispose. A null value makes each Store create its own TetcHost.
        /// </summary>
        private ITetcHost _host;

        /// <summary>
        /// Initializes a new instance of the <see cref="TetcCalibrationStorage"/> class.
        /// </summary>
        /// <param name="log">The log used for logging.</param>
        /// <param name="host">The TETC host to use, or <c>null</c> to create a new one for each store.</param>
        internal TetcCalibrationStorage(ILog log, ITetcHost host = null)
        {
            _log = log;
            _host = host;
        }

        /// <inheritdoc/>
        [DebuggerStepThrough]
        public void Store(Uri eyeTrackerUri, int numberOfCalibrationPoints, byte[] calibrationData)
        {
            _log.TraceCallerData(ClassId);

            try
            {
                using (var ownedHost = _host == null ? new TetcHost(_log) : null)
                {
                    var host = _host ?? ownedHost;
                    Task.Delay(500).Wait(); // It seems like we need a little throttling here.

                    // Checked after the first delay, so Store spends at least half a second even
                    // when TETC is not running and it throws.
                    if (!TetcUtil.Instance.IsTetcRunning)
                    {
                        throw new InvalidOperationException("TETC isn't running!");
                    }

                    var userProfileName = host.GetCurrentUserProfileName();
                    _log.DebugCallerData(ClassId, $"{nameof(eyeTrackerUri)}=[{eyeTrackerUri}]. {nameof(numberOfCalibrationPoints)}=[{numberOfCalibrationPoints}]. {nameof(userProfileName)}=[{userProfileName}].");

                    // A blank profile name aborts before any calibration data is written.
                    if (string.IsNullOrWhiteSpace(userProfileName))
                    {
                        throw new InvalidOperationException("TETC has no current profile!");
                    }

                    // The timestamp is local time formatted with the current culture, so its text
                    // differs between locales.
                    host.StoreCalibrationData(userProfileName, eyeTrackerUri, DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture), numberOfCalibrationPoints, calibrationData);
                    // With both waits, a successful Store takes at least one second.
                    Task.Delay(500).Wait(); // It seems like we need a little throttling here.
                }
            }
            catch
            {
                // Every failure, including the two checks above, is logged once and then rethrown
                // unchanged.
                const string message = "Failed to store calibration against TETC!";
                _log.ErrorCallerData(ClassId, message);

                throw;
            }
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposeManaged">True if the dispose manages objects should be disposed.</param>
        [DebuggerStepThrough]
        protected override void Dispose(bool disposeManaged)
        {
            _log.DebugCallerData(ClassId);

            base.Dispose(disposeManaged);

            _host?.Dispose();
            _host = null;
        }
    }
}
