/*
 * Runs an external renderer process and exchanges data with it through two data buffers and two
 * command queues that a factory supplies. Start creates the buffers and queues, kills any process
 * already running under the renderer's name, launches a new one and completes a server-side
 * handshake over the queues. Stop asks the renderer to exit, waits, then kills it. Face landmarks
 * go out through one buffer and rendered pixels come back through the other without locking.
 * Avatar loading and camera settings are request/response exchanges: a command is enqueued on the
 * output queue and the reply is awaited on the input queue, and one semaphore serializes these
 * exchanges with Start and Stop.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Tobii.AvatarCommunication.CommunicationApis;
using Tobii.AvatarCommunication.Commands;
using Tobii.AvatarCommunication.FaceData;
using Tobii.AvatarCommunication.Handshake;
using Tobii.AvatarCommunication.Utilities;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.AvatarCommunication.Host
{
    public class AvatarHost : DisposableBase, IAvatarHost
    {
        private readonly ICommunicationApiFactory _communicationFactory;
        private readonly IAvatarProcessLocator _processLocator;
        private readonly IAvatarProcessRunner _processRunner;

        /// <summary>
        /// CreateCommunications creates the buffers and queues only when they are missing, and Stop
        /// does not clear them, so a restart reuses them. Only DestroyCommunications, reached
        /// through Dispose, clears them.
        /// </summary>
        private IDataBuffer _imageDataBuffer;
        private IDataBuffer _landmarksDataBuffer;
        private ICommandQueue _inputCommandQueue;
        private ICommandQueue _outputCommandQueue;
        /// <summary>
        /// Handle to the launched process that IsRunning reads; Stop clears it only when it had to
        /// kill the process.
        /// </summary>
        private IProcessInfo _unityRenderer;

        /// <summary>
        /// 1920 × 1200 = 2,304,000, the capacity requested for the image buffer.
        /// </summary>
        private readonly int MaxImageBufferSize = 1920 * 1200;
        private readonly int MaxFacialLandmarksSize = FacialLandmarksData.SizeOf;

        /// <summary>
        /// These timeouts are internal, so code in the same assembly can change them.
        /// UnityStartTimeout bounds the handshake, and UnityStopTimeout bounds both the Exit
        /// enqueue and the wait for exit.
        /// </summary>
        internal TimeSpan UnityStartTimeout = TimeSpan.FromSeconds(20);
        internal TimeSpan UnityStopTimeout = TimeSpan.FromSeconds(2);
        internal TimeSpan CommandTimeout = TimeSpan.FromMilliseconds(100);
        private readonly TimeSpan DataTimeout = TimeSpan.FromMilliseconds(100);
        internal TimeSpan LoadAvatarTimeout = TimeSpan.FromSeconds(20);
        internal TimeSpan StartStopOperationTimeout = TimeSpan.FromMinutes(1);
        /// <summary>
        /// One sixth of a second, about 167 ms, for each pixel-buffer read.
        /// </summary>
        private readonly TimeSpan ImageBufferTimeout = TimeSpan.FromSeconds(1d / 6);
        /// <summary>
        /// Polling interval passed to the handshake and to every queue wait.
        /// </summary>
        private readonly TimeSpan QueueCheckInterval = TimeSpan.FromMilliseconds(60);

        /// <summary>
        /// Has one permit, so Start, Stop, LoadAvatar and both camera-setting calls run one at a
        /// time; SetFaceData and GetPixelBuffer never take it. The semaphore is not reentrant, so
        /// none of those methods may call another one while it holds the permit.
        /// </summary>
        private SemaphoreSlim _startStopLock = new SemaphoreSlim(1, 1);

        public AvatarHost(ICommunicationApiFactory communicationFactory, IAvatarProcessLocator processLocator, IAvatarProcessRunner processRunner)
        {
            _communicationFactory = communicationFactory;
            _processLocator = processLocator;
            _processRunner = processRunner;

            // Cache returns at once, so the constructor does not wait for the pre-read; when no
            // renderer is found, nothing is pre-read.
            var rendererFile = _processLocator.GetRenderersLocation();
            if (!string.IsNullOrEmpty(rendererFile))
            {
                _processRunner.Cache(rendererFile);
            }
        }

        public async Task<bool> Start()
        {
            this.LogDebug("waiting for an ongoing host operation to complete");
            // WaitAsync returns false if the permit is not free within a minute, and the method
            // then throws TimeoutException instead of returning a result.
            if (!await _startStopLock.WaitAsync(StartStopOperationTimeout))
            {
                this.LogDebug("operation lock timed out");
                throw new TimeoutException();
            }

            try
            {
                this.LogDebug("ready to start the renderer");
                // A renderer that is already running counts as success, and no second process is
                // launched.
                if (IsRunning)
                {
                    return true;
                }

                this.LogDebug("Starting...");
                
                // The buffers and queues exist before the launch because the handshake below needs
                // both queues. They are kept even if a later step returns false.
                CreateCommunications();

                var rendererLocation = _processLocator.GetRenderersLocation();
                if (string.IsNullOrEmpty(rendererLocation))
                {
                    this.LogDebug("Failed to locate the renderer");
                    return false;
                }

                // Any process with the renderer's file name is killed first, including one left
                // from an earlier run, so only the process started here runs under that name.
                if (_processRunner.IsRunning(rendererLocation))
                {
                    _processRunner.End(rendererLocation);
                }

                _unityRenderer = await _processRunner.Start(rendererLocation);

                if (_unityRenderer == null)
                {
                    this.LogDebug("Failed to launch the renderer");
                    return false;
                }

                this.LogDebug("Start avatar handshaker");
                var handshaker = new AvatarHandshaker(QueueCheckInterval);
                // The host acts as the server: it reads the "host" queue and writes the "renderer"
                // queue, and has 20 s to finish. A false result falls out of the try.
                if (await handshaker.HandshakeAsServer(_inputCommandQueue, _outputCommandQueue, UnityStartTimeout))
                {
                    this.LogDebug("Successfully started");
                    return true;
                }
            }
            finally
            {
                this.LogDebug("operation completed");
                _startStopLock.Release();
            }

            // This is reached only when the handshake failed. The finally above has already
            // released the permit, so Stop can take it; calling Stop inside the try would wait on
            // this method's own permit for a minute and then throw.
            this.LogDebug("Launched the renderer, but failed to handshake");
            await Stop();
            return false;
        }

        public async Task Stop()
        {
            this.LogDebug("waiting for an ongoing host operation to complete");
            if (!await _startStopLock.WaitAsync(StartStopOperationTimeout))
            {
                this.LogDebug("operation lock timed out");
                throw new TimeoutException();
            }

            try
            {
                this.LogDebug("ready to stop the renderer");
                // If the renderer has already exited on its own, there is nothing to do.
                if (!IsRunning)
                {
                    return;
                }

                this.LogDebug("Stopping...");

                if (_outputCommandQueue != null)
                {
                    this.LogDebug("Asking the renderer process to quit");
                    // The Exit command goes first so the renderer can quit by itself; the enqueue
                    // waits at most 2 s.
                    _outputCommandQueue.Enqueue(new Command(CommandIndex.Exit), UnityStopTimeout);
                }

                if (_unityRenderer.IsRunning)
                {
                    this.LogDebug("Waiting for the renderer process to quit");
                    // This wait also ends after 2 s, so the polite path takes at most about 4 s
                    // before it falls through to the kill.
                    _unityRenderer.WaitForExit(UnityStopTimeout);
                }

                // If the process is still alive after both waits, it is killed and the handle is
                // dropped. After a clean exit the handle stays, and IsRunning reads false from it.
                if (IsRunning)
                {
                    this.LogDebug("Renderer didn't quit nicely, killing the process");
                    _unityRenderer.ForceExit();
                    _unityRenderer = null;
                }

                this.LogDebug("Stopped");
            }
            finally
            {
                this.LogDebug("operation completed");
                _startStopLock.Release();
            }
        }

        public bool IsRunning => _unityRenderer != null && _unityRenderer.IsRunning;

        /// <summary>
        /// This does not take the semaphore. It writes the landmarks buffer directly and throws
        /// InvalidOperationException when no renderer is running.
        /// </summary>
        public void SetFaceData(FacialLandmarksData faceData)
        {
            if (!IsRunning)
            {
                throw new InvalidOperationException();
            }

            // ToArray copies only the bytes written, so the buffer gets exactly the serialized
            // data.
            using (var memoryStream = new MemoryStream())
            {
                faceData.WriteTo(memoryStream);
                _landmarksDataBuffer.Put(memoryStream.ToArray(), DataTimeout);
            }
        }

        public bool GetPixelBuffer(byte[] buffer)
        {
            if (!IsRunning)
            {
                return false;
            }

            // When stopped, this returns false instead of throwing; otherwise it returns the
            // buffer's own result after waiting up to about 167 ms.
            return _imageDataBuffer.Get(buffer, ImageBufferTimeout);
        }

        public async Task<bool> LoadAvatar(string readyPlayerMeAvatarUrl)
        {
            this.LogDebug("waiting for an ongoing host operation to complete");
            if (!await _startStopLock.WaitAsync(StartStopOperationTimeout))
            {
                this.LogDebug("operation lock timed out");
                throw new TimeoutException();
            }

            try
            {
                if (!IsRunning)
                {
                    throw new InvalidOperationException();
                }

                this.LogDebug("Loading an avatar: " + readyPlayerMeAvatarUrl);

                // The URL is sent as UTF-8 bytes, and a null URL becomes an empty payload.
                var command = new Command(CommandIndex.LoadAvatar, GetBytes(readyPlayerMeAvatarUrl ?? string.Empty));

                _outputCommandQueue.Enqueue(command, CommandTimeout);

                var resultCommandIndex = CommandIndex.Invalid; // the command code result, success or failure, should not depend on the connection/respond timeout
                // The predicate accepts only the two load outcomes, records which one arrived and
                // lets all other commands pass. It waits up to 20 s, polling every 60 ms.
                var responseSucceeded = await _inputCommandQueue.WaitForResponse(
                    _ =>
                    {
                        if (_ == CommandIndex.AvatarLoadSucceeded || _ == CommandIndex.AvatarLoadFailed)
                        {
                            resultCommandIndex = _;
                            return true;
                        }

                        return false;
                    }, LoadAvatarTimeout, QueueCheckInterval);

                // timeouts are not always an error, renderer might have a high workload 
                if (!responseSucceeded)
                {
                    this.LogDebug("Loading avatar timed out. Might still succeed.");
                }
                else
                {
                    if (resultCommandIndex == CommandIndex.AvatarLoadFailed)
                    {
                        this.LogError("Loading avatar failed.");
                    }
                    else
                    {
                        this.LogDebug("Avatar loaded.");
                    }
                }

                // The result is true only when a success reply arrived. A timeout gives false even
                // though the load may still finish, and a received failure also gives false.
                return responseSucceeded && resultCommandIndex == CommandIndex.AvatarLoadSucceeded;
            }
            finally
            {
                this.LogDebug("operation completed");
                _startStopLock.Release();
            }
        }

        public async Task<bool> SetAvatarCameraSettings(string settingsKey, bool value)
        {
            this.LogDebug("waiting for an ongoing host operation to complete");
            if (!await _startStopLock.WaitAsync(StartStopOperationTimeout))
            {
                this.LogDebug("operation lock timed out");
                throw new TimeoutException();
            }

            try
            {
                if (!IsRunning)
                {
                    throw new InvalidOperationException();
                }

                // The payload is the key, a colon, then 1 or 0; for example, key "k" with true
                // becomes "k:1".
                var command = new Command(CommandIndex.SetAvatarCameraSetting, GetBytes(string.Format("{0}:{1}", settingsKey, value ? 1 : 0)));

                _outputCommandQueue.Enqueue(command, CommandTimeout);
                // The renderer has 100 ms to acknowledge; otherwise the result is false and is
                // logged as a failure.
                var result = await _inputCommandQueue.WaitForResponse(CommandIndex.Acknowledge, CommandTimeout, QueueCheckInterval);
                if (result)
                {
                    this.LogDebug("SetAvatarCameraSettings succeded");
                }
                else
                {
                    this.LogError("SetAvatarCameraSettings failed");
                }


                return result;
            }
            finally
            {
                this.LogDebug("operation completed");
                _startStopLock.Release();
            }
        }

        public async Task<(bool, bool)> GetAvatarCameraSettings(string settingsKey)
        {
            this.LogDebug("waiting for an ongoing host operation to complete");
            if (!await _startStopLock.WaitAsync(StartStopOperationTimeout))
            {
                this.LogDebug("operation lock timed out");
                throw new TimeoutException();
            }

            try
            {
                if (!IsRunning)
                {
                    throw new InvalidOperationException();
                }

                var command = new Command(CommandIndex.GetAvatarCameraSetting, GetBytes(settingsKey));
                _outputCommandQueue.Enqueue(command, CommandTimeout);
                // The reply comes back under the same command index as the request, and
                // WaitForData returns its payload as bytes.
                var tuple = await _inputCommandQueue.WaitForData(CommandIndex.GetAvatarCameraSetting, CommandTimeout, QueueCheckInterval);

                var success = tuple.Item1;
                byte[] message = tuple.Item2;

                if (success == true)
                {
                    // The reply text is split on ':' and its second field is compared with "1".
                    // For example, "k:1" gives (true, true) and "k:0" gives (true, false).
                    var value = GetString(message)?.Split(':')[1] == "1" ? true : false;

                    return (success, value);
                }

                // A missing reply gives (false, false), so the first item, not the second,
                // separates a failure from a setting that is false.
                return (false, false);


            }
            finally
            {
                this.LogDebug("operation completed");
                _startStopLock.Release();
            }
        }

        /// <summary>
        /// Both encoding helpers log any exception and return null instead of throwing.
        /// </summary>
        private string GetString(byte[] bytes)
        {
            try
            {
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch (Exception e)
            {
                this.LogError("Failed to get string from bytes", e);
            }

            return null;
        }

        private byte[] GetBytes(string str)
        {
            try
            {
                return System.Text.Encoding.UTF8.GetBytes(str);
            }
            catch (Exception e)
            {
                this.LogError("Failed to get bytes from string", e);
            }

            return null;
        }

        /// <summary>
        /// Only missing members are created, so calling this again after Stop keeps the same
        /// buffers and queues. The host reads the "host" queue and writes the "renderer" queue.
        /// </summary>
        private void CreateCommunications()
        {
            this.LogDebug("Creating communications...");

            if (_imageDataBuffer == null)
            {
                this.LogDebug("Creating an image buffer");
                _imageDataBuffer = _communicationFactory.CreateDataBuffer("image", MaxImageBufferSize);
            }

            if (_landmarksDataBuffer == null)
            {
                this.LogDebug("Creating a landmarks buffer");
                // Sized to exactly one serialized FacialLandmarksData.
                _landmarksDataBuffer = _communicationFactory.CreateDataBuffer("face", MaxFacialLandmarksSize);
            }

            if (_inputCommandQueue == null)
            {
                this.LogDebug("Creating an input command queue");
                _inputCommandQueue = _communicationFactory.CreateCommandQueue("host");
            }

            if (_outputCommandQueue == null)
            {
                this.LogDebug("Creating an output command queue");
                _outputCommandQueue = _communicationFactory.CreateCommandQueue("renderer");
            }

            this.LogDebug("Communications created");
        }

        private void DestroyCommunications()
        {
            // Each member is disposed and then set to null, so a later CreateCommunications builds
            // fresh ones.
            _imageDataBuffer?.Dispose();
            _imageDataBuffer = null;
            _landmarksDataBuffer?.Dispose();
            _landmarksDataBuffer = null;
            _inputCommandQueue?.Dispose();
            _inputCommandQueue = null;
            _outputCommandQueue?.Dispose();
            _outputCommandQueue = null;
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();

            // Dispose returns without waiting. Stop runs asynchronously, and once it completes the
            // continuation destroys the buffers and queues, whether Stop succeeded or threw.
            Stop().ContinueWith(task => DestroyCommunications());
        }
    }
}
