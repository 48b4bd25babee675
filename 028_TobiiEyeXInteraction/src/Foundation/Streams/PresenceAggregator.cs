/*
 * Merges presence reports from several providers into one aggregated status delivered through a
 * single callback. Providers push reports into a blocking queue from their own threads. A
 * background worker started by Start launches the providers, drains the queue, keeps the latest
 * report per sender and calls the callback on that worker thread. If any sender reports an error,
 * the Presence and UserPresence providers are stopped and only HID reports decide the status until
 * no error remains, when they are restarted. Stop cancels the worker, waits for it to stop every
 * provider and discards queued reports.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Threading;

namespace Tobii.EyeX.Interaction.Foundation.Streams {
    internal sealed class PresenceAggregator : IPresenceAggregator, IDisposable {
        /// <summary>
        /// Longest time, in milliseconds, that Start waits for the worker to finish starting the
        /// providers; Start returns after this even if they are still starting.
        /// </summary>
        private const int ProcessingDataTimeout = 1000;

        private readonly List<IPresenceProvider> _presenceProviders;
        private readonly AggregatedPresenceCallback _presenceCallback;
        private readonly BlockingCollection<GenericPresenceInfo> _collection;
        /// <summary>
        /// True from Start until Stop; the worker loop runs while it holds.
        /// </summary>
        private readonly AtomicBool _running = new AtomicBool(false);
        /// <summary>
        /// True while some sender's latest report is an error, so stopping and restarting the
        /// presence streams happens once per transition.
        /// </summary>
        private readonly AtomicBool _errorMode = new AtomicBool(false);
        private Thread _processDataThread;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Latest report per sender, keyed by the sender's hash code; recreated on every Start.
        /// </summary>
        private Dictionary<int, GenericPresenceInfo> _currentPresence;
        private ManualResetEventSlim _providersStarted;

        public PresenceAggregator(List<IPresenceProvider> presenceProviders, AggregatedPresenceCallback presenceCallback)
        {
            _collection = new BlockingCollection<GenericPresenceInfo>(new ConcurrentQueue<GenericPresenceInfo>());
            _presenceCallback = presenceCallback;
            _presenceProviders = presenceProviders;

            Init();
        }

        private void Init()
        {
            foreach (var presenceProvider in _presenceProviders)
            {
                // Every provider reports through OnData, so all reports end up in the shared
                // queue.
                presenceProvider.Callback = OnData;
            }
        }

        public void Start()
        {
            // A second Start while running does nothing.
            if (!_running.CompareAndSet(false, true))
            {
                // Running
                return;
            }

            _currentPresence = new Dictionary<int, GenericPresenceInfo>();
            _errorMode.CompareAndSet(true, false);
            _cancellationTokenSource = new CancellationTokenSource();
            _providersStarted = new ManualResetEventSlim(false);
            _processDataThread = new Thread(ProcessData);
            _processDataThread.IsBackground = true;
            _processDataThread.Start();
            // Providers are started on the worker thread, and this wait lets Start return once
            // they are up or the timeout passes.
            _providersStarted.Wait(ProcessingDataTimeout);
        }

        public void Stop()
        {
            if (!_running.CompareAndSet(true, false))
            {
                // Stopped
                return;
            }

            this.LogDebug("Stopping");
            // _running is cleared first, so when the cancelled Take throws, the worker loop exits
            // and stops the providers before Join returns.
            _cancellationTokenSource.Cancel();
            _processDataThread.Join();
            GenericPresenceInfo discarded;
            // Emptying the queue keeps reports from this run from being processed after the next
            // Start.
            while (_collection.TryTake(out discarded))
            {
            }
            this.LogDebug("Stopped");
        }

        public bool IsUserActive()
        {
            // Returns the answer of the first HID-typed provider that is a HidPresenceProvider, or
            // false when there is none.
            foreach (var presenceProvider in _presenceProviders)
            {
                if (presenceProvider.Type != PresenceProviderType.Hid)
                    continue;

                var hidPresenceProvider = presenceProvider as HidPresenceProvider;
                if (hidPresenceProvider != null)
                    return hidPresenceProvider.IsUserActive();
            }
            return false;
        }

        private void OnData(GenericPresenceInfo genericPresenceInfo)
        {
            try
            {
                // Cancellation during Stop makes the add throw; that case is ignored and the
                // report dropped.
                _collection.Add(genericPresenceInfo, _cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                this.LogDebug($"Adding data raised error: {ex.Message}", ex);
            }
        }

        private void ProcessData()
        {
            foreach (var presenceProvider in _presenceProviders)
            {
                presenceProvider.Start();
            }

            _providersStarted.Set();
            while (_running.Get())
            {
                try
                {
                    // Blocks until a report arrives or Stop cancels the token.
                    var genericPresenceInfo = _collection.Take(_cancellationTokenSource.Token);
                    HandleData(genericPresenceInfo);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    this.LogError($"Taking data raised error: {ex.Message}", ex);
                }
            }

            // Providers are stopped on the same thread that started them.
            foreach (var presenceProvider in _presenceProviders)
            {
                presenceProvider.Stop();
            }
        }

        private void HandleData(GenericPresenceInfo genericPresenceInfo)
        {
            this.LogDebug($"GenericPresenceInfo received: {genericPresenceInfo.Status}, {genericPresenceInfo.AttentionOnTrackedScreen}, {genericPresenceInfo.Sender}");

            // A newer report from the same sender replaces the older one, so each sender counts
            // once.
            var key = genericPresenceInfo.Sender.GetHashCode();
            if (_currentPresence.ContainsKey(key))
            {
                _currentPresence[key] = genericPresenceInfo;
            }
            else
            {
                _currentPresence.Add(key, genericPresenceInfo);
            }

            // An error entry stays until that sender sends a non-error report, which keeps the
            // aggregator in error mode meanwhile.
            if (_currentPresence.Values.Any(value => value.Status == GenericPresenceInfo.PresenceStatus.Error))
            {
                if (_errorMode.CompareAndSet(false, true))
                {
                    StopPresenceStreams();
                }

                HandleDataWithError();
            }
            else
            {
                if (_errorMode.CompareAndSet(true, false))
                {
                    StartPresenceStreams();
                }

                HandleDataWithNoError();
            }
        }

        private void HandleDataWithNoError()
        {
            var anyPresent = _currentPresence.Values.Any(value => value.Status == GenericPresenceInfo.PresenceStatus.Present);
            var anyAway = _currentPresence.Values.Any(value => value.Status == GenericPresenceInfo.PresenceStatus.Away);
            var aggregatedPresenceInfo = new AggregatedPresenceInfo { Error = false, Senders = new HashSet<PresenceProviderType>() };
            // Present outranks Away, which outranks Unknown, and Senders names the provider types
            // reporting the winning status. Example: Presence says Away and HID says Present,
            // which gives Present with Senders {Hid}.
            if (anyPresent)
            {
                aggregatedPresenceInfo.Status = GenericPresenceInfo.PresenceStatus.Present;
                foreach (var genericPresenceInfo in _currentPresence.Values.Where(value => value.Status == GenericPresenceInfo.PresenceStatus.Present).Select(value => value.Sender).ToList())
                {
                    aggregatedPresenceInfo.Senders.Add(((IPresenceProvider)genericPresenceInfo).Type);
                }
            }
            else if (anyAway)
            {
                aggregatedPresenceInfo.Status = GenericPresenceInfo.PresenceStatus.Away;
                foreach (var genericPresenceInfo in _currentPresence.Values.Where(value => value.Status == GenericPresenceInfo.PresenceStatus.Away).Select(value => value.Sender).ToList())
                {
                    aggregatedPresenceInfo.Senders.Add(((IPresenceProvider)genericPresenceInfo).Type);
                }
            }
            else
            {
                // Reached when no sender reports Present or Away, for example when all report
                // Unknown.
                aggregatedPresenceInfo.Status = GenericPresenceInfo.PresenceStatus.Unknown;
            }

            this.LogDebug($"Aggregated GenericPresenceInfo updated: Status = {aggregatedPresenceInfo.Status}, Error = {aggregatedPresenceInfo.Error}, Senders = {string.Join(",", aggregatedPresenceInfo.Senders)}");
            _presenceCallback.Invoke(aggregatedPresenceInfo);
        }

        private void HandleDataWithError()
        {
            // Only reports from HID-typed providers decide the status; reports from every other
            // provider, including the one in error, are ignored.
            var anyPresent = _currentPresence.Values.Any(value => value.Sender is IPresenceProvider && ((IPresenceProvider)value.Sender).Type == PresenceProviderType.Hid && value.Status == GenericPresenceInfo.PresenceStatus.Present);
            var anyAway = _currentPresence.Values.Any(value => value.Sender is IPresenceProvider && ((IPresenceProvider)value.Sender).Type == PresenceProviderType.Hid && value.Status == GenericPresenceInfo.PresenceStatus.Away);
            var aggregatedPresenceInfo = new AggregatedPresenceInfo { Error = true, Senders = new HashSet<PresenceProviderType>() };
            if (anyPresent)
            {
                aggregatedPresenceInfo.Status = GenericPresenceInfo.PresenceStatus.Present;
                aggregatedPresenceInfo.Senders.Add(PresenceProviderType.Hid);
            }
            else if (anyAway)
            {
                aggregatedPresenceInfo.Status = GenericPresenceInfo.PresenceStatus.Away;
                aggregatedPresenceInfo.Senders.Add(PresenceProviderType.Hid);
            }
            else
            {
                aggregatedPresenceInfo.Status = GenericPresenceInfo.PresenceStatus.Unknown;
            }

            this.LogDebug($"Aggregated GenericPresenceInfo updated: Status = {aggregatedPresenceInfo.Status}, Error = {aggregatedPresenceInfo.Error}, Senders = {string.Join(",", aggregatedPresenceInfo.Senders)}");
            _presenceCallback.Invoke(aggregatedPresenceInfo);
        }

        private void StartPresenceStreams()
        {
            // Only Presence and UserPresence providers are restarted; HID and ambient light
            // providers keep running through error mode.
            foreach (var presenceProvider in _presenceProviders.Where(presenceProvider => presenceProvider.Type == PresenceProviderType.Presence || presenceProvider.Type == PresenceProviderType.UserPresence))
            {
                presenceProvider.Start();
            }
        }

        private void StopPresenceStreams()
        {
            foreach (var presenceProvider in _presenceProviders.Where(presenceProvider => presenceProvider.Type == PresenceProviderType.Presence || presenceProvider.Type == PresenceProviderType.UserPresence))
            {
                presenceProvider.Stop();
            }
        }

        public void Dispose()
        {
            // Stop runs first so the worker no longer uses the queue or token source when they are
            // disposed.
            this.Stop();
            this._collection?.Dispose();
            this._cancellationTokenSource?.Dispose();
        }
    }
}
