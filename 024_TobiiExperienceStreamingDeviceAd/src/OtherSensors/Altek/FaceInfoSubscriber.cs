/*
 * Polls a fixed JSON file on a one-second timer and hands the newest FaceInfo in it to the
 * subscriber's callback. Subscribe creates the timer with no initial delay. Each tick reads the
 * whole file, parses it with FaceInfoParser and publishes only the last object. An Interlocked
 * flag makes a tick return at once while an earlier read is still running, so reads never overlap.
 * Unsubscribe disposes the timer and clears it so Subscribe can run again; Dispose only disposes
 * it.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Device;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    internal class FaceInfoSubscriber : ISubscriber<FaceInfo>
    {
        private const string FilePath = @"C:\altek\FaceInfo\face_info.json";

        /// <summary>
        /// 1 / 1D is 1.0, so there is one poll per second.
        /// </summary>
        private static readonly TimeSpan PollingInterval = TimeSpan.FromSeconds(1 / 1D);

        private readonly FaceInfoParser _faceInfoParser = new FaceInfoParser();

        private readonly ITimerFactory _timerFactory;
        private ITimer _timer;
        /// <summary>
        /// 0 when idle and 1 while a tick's read is running; only RunOrSkipIfAlreadyRunning changes
        /// it.
        /// </summary>
        private int _running;

        public FaceInfoSubscriber(ITimerFactory timerFactory)
        {
            _timerFactory = timerFactory;
        }

        /// <summary>
        /// Presence means only that the file exists; its content is not checked.
        /// </summary>
        public static bool IsSensorPresent() => File.Exists(FilePath);

        public void Subscribe(Action<FaceInfo> callback)
        {
            // A second Subscribe without Unsubscribe in between throws, so each instance has at
            // most one timer.
            if (_timer != null)
            {
                throw new InvalidOperationException();
            }

            this.LogDebug("Starting altek face info subscription");

            // The callback travels as the timer state and is cast back on each tick; TimeSpan.Zero
            // makes the first read happen right away.
            _timer = _timerFactory.Create(state =>
                {
                    var cb = (Action<FaceInfo>)state;
                    RunOrSkipIfAlreadyRunning(() => ReadStream(cb));
                },
                callback, TimeSpan.Zero, PollingInterval);
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending altek face info subscription");

            _timer.Dispose();
            _timer = null;
        }

        private void ReadStream(Action<FaceInfo> callback)
        {
            string content;

            // FileShare.ReadWrite lets other handles keep reading and writing the file while it is
            // open here.
            using (var fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var strmReader = new StreamReader(fileStream, Encoding.Default))
            {
                content = strmReader.ReadToEnd();
            }

            // Only the most recent object in the file is published. Nothing is published if the file
            // holds no object.
            var faceInfos = _faceInfoParser.Parse(content).ToList();
            if (faceInfos.Count == 0)
            {
                return;
            }

            var faceInfo = faceInfos.Last();

            callback(faceInfo);
        }

        [SuppressMessage("Microsoft.Design", "MaintainabilityCA:AvoidLackOfCohesionOfMethods",
            Justification =
                "False positive. Method does not need access to any field, so likelihood for positive is low.")]
        private void RunOrSkipIfAlreadyRunning(Action action)
        {
            // The flag is set to 1 only if it was 0. A tick that finds it already 1 is dropped,
            // not queued. The finally block clears the flag even when the read or parse throws, so
            // later ticks still run.
            if (Interlocked.CompareExchange(ref _running, 1, 0) == 1)
            {
                return;
            }

            try
            {
                action();
            }
            finally
            {
                _running = 0;
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
