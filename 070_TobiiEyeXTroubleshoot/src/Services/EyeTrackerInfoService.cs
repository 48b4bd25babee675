/*
 * Reads engine state strings from the eye tracker runtime through a lazily created Host, blocking
 * the caller until each request finishes or times out. Both public queries go through
 * GetEngineState. It runs the success callback with the state value, or the failure callback on
 * timeout or an invalid result, and then the always callback in either case. Dispose releases the
 * Host and clears the field, so a later query creates a fresh one.
 */
using System;
using System.Threading;
using Tobii.Interaction;

namespace Tobii.EyeX.Troubleshoot.Services
{
    public class EyeTrackerInfoService : IDisposable, IEyeTrackerInfoService
    {
        private Host _host;

        public void GetEyeTrackingGeneration(int timeout, Action<String> success, Action failure, Action always)
        {
            GetEngineState("eyeTracking.info.generation", success, failure, always, timeout);
        }

        public void GetEyeTrackingInfoIntegrationType(Action<String> success)
        {
            GetEngineState("eyeTracking.info.integrationtype", success);
        }

        public void Dispose()
        {
            _host?.Dispose();
            _host = null;
        }

        /// <summary>
        /// A faulted request makes Wait throw before either try block is entered, so no callback
        /// runs, not even always. The integration type query relies on the default timeout of 5000
        /// ms.
        /// </summary>
        private void GetEngineState(string statePath, Action<String> success, Action failure = null, Action always = null, int timeout = 5000)
        {
            if (_host == null)
            {
                _host = new Host();
            }
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            var task = _host.States.GetStateAsync<string>(statePath);

            // make sure request times out
            if (task.Wait(timeout, cancellationTokenSource.Token) && task.Result.IsValid)
            {
                try
                {
                    //Run success if it exists
                    success?.Invoke(task.Result.Value);
                }
                finally
                {
                    //Run always if it exists
                    always?.Invoke();
                }
            }
            else
            {
                cancellationTokenSource.Cancel();
                try
                {
                    //Run failure if it exists
                    failure?.Invoke();
                }
                finally
                {
                    //Run always if it exists
                    always?.Invoke();
                }
            }
        }
    }
}
