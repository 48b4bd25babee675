using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Briteza.ElementDetection.Utils.Exceptions;

namespace Briteza.ElementDetection.Utils
{
    /// <summary>
    /// Provides methods to handle native actions like the creation of an automation element or the traversing of a UI tree.
    /// </summary>
    public static class NativeActionHelper
    {
        /// <summary>
        /// Invokes the native action.
        /// </summary>
        /// <param name="nativeAction">The native action.</param>
        /// <exception cref="Win32Exception"></exception>
        /// <exception cref="UiAutomationException">Thrown if the given action throws an <see cref="COMException"/>, but the error code is known.</exception>
        public static void Invoke(Action nativeAction)
        {
            // A null action is a no-op rather than an error, so callers can pass optional work
            // without checking it first.
            try
            {
                nativeAction?.Invoke();
            }
            catch (COMException getElementFromPointException)
            {
                // COM errors whose HRESULT is one of the known ErrorCode values become a typed
                // UiAutomationException; all other COM errors fall through.
                if (ConvertException(getElementFromPointException, out UiAutomationException uiaException))
                {
                    throw uiaException;
                }

                // The COMException message is kept, but it is not attached as the inner exception
                // of the Win32Exception.
                throw new Win32Exception(Marshal.GetLastWin32Error(), getElementFromPointException.Message);
            }
        }

        /// <summary>
        /// Invokes the native action asynchronously.
        /// </summary>
        /// <param name="nativeAction">The native action.</param>
        /// <param name="timeout">The timeout.</param>
        /// <exception cref="TimeoutException"></exception>
        /// <exception cref="Win32Exception"></exception>
        /// <exception cref="UiAutomationException">Thrown if the given action throws an <see cref="COMException"/>, but the error code is known.</exception>
        public static async Task InvokeAsync(Action nativeAction, TimeSpan? timeout = null)
        {
            // Errors thrown by the action are captured inside the task rather than faulting it, so
            // they can be rethrown after the timeout check.
            Exception invokeException = null, nativeActionException = null;
            bool taskFinished = true;
            try
            {
                using (var timeoutCancellationTokenSource = new CancellationTokenSource())
                {
                    var task = Task.Run(delegate {
                        try { Invoke(nativeAction); }
                        catch (Exception ex) { nativeActionException = ex; }
                    }, timeoutCancellationTokenSource.Token);

                    if (timeout.HasValue)
                    {
                        // Whichever of the two tasks finishes first decides the outcome;
                        // taskFinished is false only when the delay won.
                        taskFinished = (await Task.WhenAny(task, Task.Delay(timeout.Value, timeoutCancellationTokenSource.Token)).ConfigureAwait(false)) == task;

                        // Cancel the delay task so that the delay task will not run anymore
                        timeoutCancellationTokenSource.Cancel();
                    }
                    else
                    {
                        // Without a timeout this waits for as long as the action runs.
                        await task.ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // A TaskCanceledException comes from the cancelled token and is not reported as a
                // failure.
                if (!(ex is TaskCanceledException))
                {
                    invokeException = nativeActionException == null ? ex : new AggregateException(ex, nativeActionException);
                }
            }

            // A timeout is checked first, so it takes precedence over any other captured error.
            // The abandoned action task keeps running in the background.
            if (timeout.HasValue && !taskFinished)
            {
                throw new TimeoutException($"The native action did not finish within the given timeout: {timeout.Value.TotalMilliseconds} ms");
            }
            if (invokeException != null)
            {
                throw invokeException;
            }
            if (nativeActionException != null)
            {
                throw nativeActionException;
            }
        }

        /// <summary>
        /// Invokes the native action and returns the result.
        /// </summary>
        /// <typeparam name="T">The return type of the native action.</typeparam>
        /// <param name="nativeAction">The native action.</param>
        /// <param name="defaultValue">The default value. Will be used if the given native action is <c>null</c>.</param>
        /// <exception cref="Win32Exception"></exception>
        /// <exception cref="UiAutomationException">Thrown if the given action throws an <see cref="COMException"/>, but the error code is known.</exception>
        public static T Invoke<T>(Func<T> nativeAction, T defaultValue = default(T))
        {
            try
            {
                // A null action returns defaultValue without running anything.
                return nativeAction != null ? nativeAction() : defaultValue;
            }
            catch (COMException getElementFromPointException)
            {
                if (ConvertException(getElementFromPointException, out UiAutomationException uiaException))
                {
                    throw uiaException;
                }

                throw new Win32Exception(Marshal.GetLastWin32Error(), getElementFromPointException.Message);
            }
        }

        /// <summary>
        /// Invokes the native action and returns the result asynchronously.
        /// </summary>
        /// <typeparam name="T">The return type of the native action.</typeparam>
        /// <param name="nativeAction">The native action.</param>
        /// <param name="defaultValue">The default value. Will be used if the given native action is <c>null</c>.</param>
        /// <param name="timeout">The timeout.</param>
        /// <exception cref="TimeoutException"></exception>
        /// <exception cref="Win32Exception"></exception>
        /// <exception cref="UiAutomationException">Thrown if the given action throws an <see cref="COMException"/>, but the error code is known.</exception>
        public static async Task<T> InvokeAsync<T>(Func<T> nativeAction, T defaultValue = default(T), TimeSpan? timeout = null)
        {
            Exception invokeException = null, nativeActionException = null;
            bool taskFinished = true;
            T result = defaultValue;
            try
            {
                using (var timeoutCancellationTokenSource = new CancellationTokenSource())
                {
                    var task = Task.Run(delegate {
                        // On failure the task still returns defaultValue, so result ends up as
                        // defaultValue and the captured exception is rethrown below.
                        try { return Invoke(nativeAction, defaultValue); }
                        catch (Exception ex) { nativeActionException = ex; return defaultValue; }
                    }, timeoutCancellationTokenSource.Token);

                    if (timeout.HasValue)
                    {
                        taskFinished = (await Task.WhenAny(task, Task.Delay(timeout.Value, timeoutCancellationTokenSource.Token)).ConfigureAwait(false)) == task;

                        // Cancel the delay task so that the delay task will not run anymore
                        timeoutCancellationTokenSource.Cancel();

                        // The result is only read when the action finished before the timeout, so
                        // the call does not wait for an action that outlived the timeout.
                        if (taskFinished)
                        {
                            result = await task.ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        result = await task.ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is TaskCanceledException))
                {
                    // When both the await and the action failed, both exceptions are kept together
                    // in one AggregateException.
                    invokeException = nativeActionException == null ? ex : new AggregateException(ex, nativeActionException);
                }
            }

            if (timeout.HasValue && !taskFinished)
            {
                throw new TimeoutException($"The native action did not finish within the given timeout: {timeout.Value.TotalMilliseconds} ms");
            }
            if (invokeException != null)
            {
                throw invokeException;
            }
            if (nativeActionException != null)
            {
                throw nativeActionException;
            }

            return result;
        }

        /// <summary>
        /// Returns true and a typed exception only when the HRESULT is a defined ErrorCode value;
        /// otherwise it returns false with a null exception.
        /// </summary>
        private static bool ConvertException(COMException ex, out UiAutomationException uiaException)
        {
            bool result;
            // The cast to uint reads the HRESULT by its bit pattern, so a negative HRESULT such as
            // 0x80040201 can match an enum value above int.MaxValue.
            if (Enum.IsDefined(typeof(ErrorCode), (uint)ex.ErrorCode))
            {
                uiaException = new UiAutomationException((ErrorCode)(uint)ex.ErrorCode, ex);
                result = true;
            }
            else
            {
                uiaException = null;
                result = false;
            }

            return result;
        }
    }
}
