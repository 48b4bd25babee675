/*
 * Wraps one eye tracker, created by a factory for a Uri, and turns its callback-based operations
 * into Tasks that yield an ErrorCode. Connect and StopTracking complete a TaskCompletionSource
 * from the tracker's callback, while StartTracking runs the synchronous StartPresenceStream on a
 * started Task. Exceptions raised by these calls become results rather than faulted tasks: an
 * EyeTrackerException yields its own code and anything else yields GenericError. After Dispose the
 * tracker reference is null, and every operation throws InvalidOperationException.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Gaze.Core;
using Tobii.Gaze.Core.Internal;

namespace Tobii.EyeX.EyeTracking
{
    internal sealed class PresenceDevice : DisposableBase, IPresenceDevice
    {
        private IExtendedEyeTracker _presenceDevice;

        public PresenceDevice(IEyeTrackingComponentFactory factory, Uri url)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }
            // Because of the as-cast, a tracker that is not an IExtendedEyeTracker leaves the
            // field null, and later calls then throw as though the object were disposed.
            _presenceDevice = factory.CreateEyeTracker(url) as IExtendedEyeTracker;
        }

        /// <summary>
        /// Returns null once the object has been disposed.
        /// </summary>
        public IExtendedEyeTracker Device
        {
            get { return _presenceDevice; }
        }

        public Task<ErrorCode> Connect()
        {
            if (_presenceDevice == null)
            {
                throw new InvalidOperationException("Eye tracker has been disposed!");
            }

            var tcs = new TaskCompletionSource<ErrorCode>();
            try
            {
                _presenceDevice.ConnectAsync(delegate(ErrorCode result)
                {
                    // Since we don't know if the event loop calls the callback multiple times, we need to check for this, 
                    // otherwise we get an exception in the event loop which will crash it
                    if (!tcs.TrySetResult(result))
                    {
                        this.LogWarning("Connect callback called more than once, second time ignored to avoid exception thrown on eye tracker event loop!");
                    }
                });
            }
            catch (EyeTrackerException ex)
            {
                // If ConnectAsync throws synchronously, the task completes at once with the
                // exception's code.
                tcs.SetResult(ex.ErrorCode);
            }
            catch (Exception ex)
            {
                tcs.SetResult(ErrorCode.GenericError);
            }

            return tcs.Task;
        }

        public Task<ErrorCode> StartTracking()
        {
            if (_presenceDevice == null)
            {
                throw new InvalidOperationException("Presence device has been disposed!");
            }

            // The Task constructor plus Start runs StartPresenceStream on the default scheduler,
            // so the caller is not blocked; every exception is caught inside, so the task
            // completes with a code instead of faulting.
            var task = new Task<ErrorCode>(() =>
            {
                try
                {
                    _presenceDevice.StartPresenceStream();
                    return ErrorCode.Ok;
                }
                catch (EyeTrackerException ex)
                {
                    return ex.ErrorCode;
                }
                catch (Exception ex)
                {
                    return ErrorCode.GenericError;
                }
            });

            task.Start();

            return task;
        } 

        public Task<ErrorCode> StopTracking()
        {
            if (_presenceDevice == null)
            {
                throw new InvalidOperationException("Presence device has been disposed!");
            }
            var tcs = new TaskCompletionSource<ErrorCode>();

            // After 1000 ms the token cancels the task unless the callback has already completed
            // it; the TrySet calls let whichever outcome arrives first win and silently drop later
            // ones, and an awaited cancellation surfaces as TaskCanceledException.
            var cancellationTokenSource = new System.Threading.CancellationTokenSource(1000);
            cancellationTokenSource.Token.Register(() => tcs.TrySetCanceled(), false);
            
            try
            {
                _presenceDevice.StopPresenceStreamAsync(delegate(ErrorCode result)
                {
                    tcs.TrySetResult(result);
                });
            }
            catch (EyeTrackerException ex)
            {
                tcs.TrySetResult(ex.ErrorCode);
            }
            catch (Exception ex)
            {
                tcs.TrySetResult(ErrorCode.GenericError);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Only the managed path releases the tracker, and nulling the field makes repeated Dispose
        /// calls no-ops.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
            if (!disposeManaged || _presenceDevice == null)
            {
                return;
            }
            _presenceDevice.Dispose();
            _presenceDevice = null;
        }
    }
}
