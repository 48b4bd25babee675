namespace Tobii.Licensing
{
    using System;
    using System.Globalization;
    using System.Timers;

    using Timer = System.Timers.Timer;

    /// <summary>
    /// Class for monitoring that some license operation does not exceed some max time
    /// If the operation does not complete within the given time, a logging operation
    /// is done by the monitor.
    /// </summary>
    /// <remarks>
    /// Typically used to detect operations waiting for responses from the license server
    /// as the seems to hang when the license server does not respond.
    /// </remarks>
    public class LicenseOperationMonitor : DisposableBase
    {
        /// <summary>
        /// Timer used
        /// </summary>
        private readonly Timer _operationTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseOperationMonitor" /> class.
        /// </summary>
        /// <param name="maxOperationTimeMS">
        /// Max opertion time in milliseconds
        /// </param>
        /// <param name="licenseLogger">
        /// The license logger.
        /// </param>
        public LicenseOperationMonitor(double maxOperationTimeMS, ILicenseLogger licenseLogger)
        {
            // With AutoReset false, the warning is logged at most once per monitor,
            // maxOperationTimeMS after construction.
            this._operationTimer = new Timer(maxOperationTimeMS) { AutoReset = false };
            // Elapsed runs on a thread-pool thread, so the logger gets this call from another
            // thread while the monitored call is still running.
            this._operationTimer.Elapsed += (o, e) =>
                {
                    licenseLogger.Warning(string.Format(
                        CultureInfo.InvariantCulture,
                        "A license operation is not responding within the expected time ({0}). QLM server may not be responsive.",
                        TimeSpan.FromMilliseconds(maxOperationTimeMS)));
                };

            this._operationTimer.Start();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposeManaged">
        /// True to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // Stopping the timer on dispose means a call that finishes in time logs nothing.
                this._operationTimer?.Stop();
                this._operationTimer?.Dispose();
            }

            base.Dispose(disposeManaged);
        }
    }
}
