/*
 * Keeps the most recent input tokens in a bounded list, timed by one stopwatch, and raises Updated
 * whenever the history changes. EnqueueInputToken cancels pending delays, closes the previous
 * token's time, stamps and appends the new one, drops the oldest past Capacity and raises Updated.
 * Triggers can ask for delayed updates through AddNewTimers; when a delay ends, the last token's
 * time is refreshed and Updated is raised again on the timer's thread.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public class InputHistory : DisposableBase, IEnumerable<InputToken>
    {
        /// <summary>
        /// Guarded by locking the list itself; the indexer and GetEnumerator read it without that
        /// lock.
        /// </summary>
        private readonly List<InputToken> _inputTokens				= new List<InputToken>();
        private readonly Stopwatch _stopwatch						= new Stopwatch();
        private readonly MultiStepTimer _multiStepTimer;

        public event System.EventHandler Updated = (e, k) => {};
        public InputToken NewestInputToken { get; private set; }
        /// <summary>
        /// Only ever grows, through SetMinimumCapacity.
        /// </summary>
        public int Capacity { get; private set; }

        public InputToken this[int index] => _inputTokens[index];

        public int Count => _inputTokens.Count;

        public InputHistory()
        {
            SetMinimumCapacity(10); // Doesn't need to be able to hold a lot of events by default
            _stopwatch.Start();
            // Each timer step calls FinalDelayProc on the timer's background thread.
            _multiStepTimer = new MultiStepTimer(FinalDelayProc);
        }

        private void FinalDelayProc()
        {
            UpdateLastInputToken();
            OnUpdated();
        }

        public void UpdateLastInputToken()
        {
            lock (_inputTokens)
            {
                var lastToken = _inputTokens.LastOrDefault();
                // An empty history has no last token, so nothing is updated.
                lastToken?.Update(_stopwatch.Elapsed);
            }
        }

        public void EnqueueInputToken(InputToken inputToken)
        {
            // Delays requested for earlier tokens are dropped; a trigger must request again after
            // the new token arrives.
            _multiStepTimer.Reset();
            // Gives the previous token its final elapsed time before the new one takes over.
            UpdateLastInputToken();
            var now = _stopwatch.Elapsed;

            PopulateToken(inputToken, now);
            lock (_inputTokens)
            {
                _inputTokens.Add(inputToken);

                // Remove the oldest tokens
                while (_inputTokens.Count > Capacity)
                {
                    // Example: with Capacity 10, adding an 11th token removes the oldest.
                    _inputTokens.RemoveAt(0);
                }
            }

            // Set outside the lock and after the add, so triggers reading the history in Updated
            // see this token both here and as the last list entry.
            NewestInputToken = inputToken;

            OnUpdated();
        }

        private static void PopulateToken(InputToken waitingInputToken, System.TimeSpan now)
        {
            waitingInputToken.StartTime = now;
            waitingInputToken.Update(now);
            // Latency is the UTC wall-clock time now minus the token's own timestamp.
            waitingInputToken.Latency = System.DateTime.UtcNow - waitingInputToken.Timestamp;
        }

        /// <summary>
        /// A smaller value than the current Capacity is ignored, so several users can each ask for
        /// their own minimum.
        /// </summary>
        public void SetMinimumCapacity(int minimumCapacity)
        {
            if (Capacity < minimumCapacity)
            {
                Capacity = minimumCapacity;
            }
        }

        protected virtual void OnUpdated()
        {
            Updated(this, new System.EventArgs());
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            _multiStepTimer.Dispose();
            _stopwatch?.Stop();
        }

        #region IEnumerable

        public IEnumerator<InputToken> GetEnumerator()
        {
            return _inputTokens.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Delays count from the last enqueue, since the timer resets there.
        /// </summary>
        public void AddNewTimers(List<System.TimeSpan> finalDelayTimerRequests)
        {
            _multiStepTimer.AddMoreSteps(finalDelayTimerRequests);
        }

        /// <summary>
        /// Gives a locked copy, unlike the enumerator which walks the live list.
        /// </summary>
        public InputToken[] ToArray()
        {
            lock (_inputTokens)
            {
                return _inputTokens.ToArray();
            }
        }

        /// <summary>
        /// Returns the second newest token, or null when fewer than two tokens are held.
        /// </summary>
        public InputToken GetPreviousInputToken()
        {
            return ToArray().AsEnumerable().Reverse().Skip(1).FirstOrDefault();
        }
    }
}
