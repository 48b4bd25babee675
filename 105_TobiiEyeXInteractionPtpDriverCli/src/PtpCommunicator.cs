using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.EyeX.Interaction.PtpDriverClient.Exceptions;

namespace Tobii.EyeX.Interaction.PtpDriverClient
{
    /// <summary>
    /// Owns the driver handle and the four driver commands, and runs one background loop that reads
    /// gestures until disposed.
    /// </summary>
    public class PtpCommunicator : IPtpCommunicator
    {
        /// <summary>
        /// A named semaphore of one is shared across processes on the machine, so only one
        /// communicator can hold the driver at a time; any thread may release it.
        /// </summary>
        private static readonly Semaphore SingltonMutex = new Semaphore(1, 1, "7D8A2C9A-B8E0-439B-85E8-524CE86822B9");
        private const int WaitMutexTime = 300;

        private readonly PtpDriverHandle _driverHandle;

        private readonly CancellationTokenSource _cancellation;

        private readonly ReadGestureCommand _readGestureCommand;
        private readonly FlushCommand _flushCommand;
        private readonly StartStopCommand _startStopCommand;
        private readonly SwitchModeCommand _modeSwitch;

        private PtpCommunicator(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                throw new ArgumentNullException(nameof(deviceName), "Device name cannot be null");
            }

            // Waits up to 300 ms for the semaphore. On timeout the constructor throws before any
            // handle is opened, so nothing needs releasing.
            if (!SingltonMutex.WaitOne(WaitMutexTime))
            {
                throw new PtpCommunicatorExclusiveAccessException("Could not get exclusive access to the driver");
            }

            // The handle must be open before the commands are built, because each command captures
            // the handle it is given.
            try
            {
                _driverHandle = new PtpDriverHandle(deviceName);
                _driverHandle.Open();
            }
            catch
            {
                SingltonMutex.Release();
                throw;
            }

            _readGestureCommand = new ReadGestureCommand(_driverHandle.DriverHandle);
            _startStopCommand = new StartStopCommand(_driverHandle.DriverHandle);
            _flushCommand = new FlushCommand(_driverHandle.DriverHandle);
            _modeSwitch = new SwitchModeCommand(_driverHandle.DriverHandle);

            _cancellation = new CancellationTokenSource();

            // Starts reading straight away, so handlers attached after construction can miss
            // gestures that arrive first.
            RunCommunicationLoop();
        }

        private void RunCommunicationLoop()
        {
            var taskToken = _cancellation.Token;
            // StartNew with an async lambda returns a task of a task. The outer task finishes at
            // the first await, so the loop's lifetime is not tracked here.
            Task.Factory.StartNew(async () =>
            {
                // Cancellation is only checked between reads. A pending read keeps the loop
                // waiting until the driver answers.
                while (taskToken.IsCancellationRequested == false)
                {
                    GestureData gestureData;
                    try
                    {
                        gestureData = await _readGestureCommand.ExecuteAsync();
                    }
                    catch (Exception ex)
                    {
                        // A failed read is logged and the loop goes on. Flushing clears pending
                        // driver data before the next read.
                        System.Console.WriteLine(ex);
                        
                        // Flush and wait 100ms
                        try
                        {
                            _flushCommand.Execute();
                        }
                        catch (Exception flushEx)
                        {
                            System.Console.WriteLine(flushEx);
                        }
                        // If cancellation comes during the delay, it throws and ends the loop.
                        await Task.Delay(100, taskToken);
                        continue;
                    }

                    // Copying the handler to a local keeps it from turning null between the check
                    // and the call.
                    var handler = GestureDetected;
                    if (handler != null)
                    {
                        // Lightweight fire and forget pattern.
                        // It ensures that the handlers don't block the communication loop.
                        Task.Run(() => handler(this, gestureData)).Forget();
                    }
                }
            }, taskToken);
        }

        public event EventHandler<GestureData> GestureDetected;

        /// <summary>
        /// Sends stop first, while the handle is still open, and only then cancels the loop and
        /// closes the handle. The semaphore is released last, from whichever thread disposes.
        /// </summary>
        public void Dispose()
        {
            // The stop request is not awaited, so the handle may close while it is still pending.
            _startStopCommand.StopAsync();
            _cancellation.Cancel();
            _driverHandle.Dispose();
            SingltonMutex.Release();
        }

        /// <summary>
        /// async void: exceptions from start are not returned to the caller. The reported digitizer
        /// size is only written to the console.
        /// </summary>
        public async void StartGestureDetection(int currentUserDoubleClickTimedMs, int oneFingerHeldThresholdMs, double twoFingerDragDistanceThresholdMm, double twoFingerDragVelocityThresholdMmPerSecond)
        {
            try
            {
                var result = await _startStopCommand.StartAsync(currentUserDoubleClickTimedMs, oneFingerHeldThresholdMs, twoFingerDragDistanceThresholdMm, twoFingerDragVelocityThresholdMmPerSecond);
                System.Console.WriteLine($"Digitizer size: {result.DigitizerWidth} x {result.DigitizerHeight}");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        public void StopGestureDetection()
        {
            _startStopCommand.StopAsync();
        }

        public void Flush()
        {
            _flushCommand.Execute();
        }

        public void SetMode(GestureRecognizerMode mode)
        {
            _modeSwitch.Execute(mode);
        }

        /// <summary>
        /// The constructor is private, so instances come only through this method, which the
        /// factory calls.
        /// </summary>
        internal static IPtpCommunicator Create(string deviceName)
        {
            return new PtpCommunicator(deviceName);
        }
    }
}
