/*
 * Feeds a stream of window events, filtered by process name and id, to each pattern's Test, and
 * hands one match callback to all patterns. Setup must be called to start listening.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace Tobii.EyeX.Interaction.Core.WindowsEvents
{
    public class WinEventPatternMatcher
    {
        private readonly IObservable<WinEventData> _winEvents;
        private readonly Func<string, int, bool> _processFilter;
        private readonly IEnumerable<WinEventPattern> _patterns;

        public WinEventPatternMatcher(IObservable<WinEventData> winEvents, IEnumerable<WinEventPattern> patterns, Func<string, int, bool> processFilter)
        {
            _winEvents = winEvents;
            _patterns = patterns;
            _processFilter = processFilter;
        }

        public void Setup()
        {
            // The subscription is not kept, and each call to Setup adds another one, so every
            // event would be tested once per call.
            _winEvents.Where(Filter).Subscribe(TestPatterns);                        
        }

        /// <summary>
        /// Each pattern gets the same callback, replacing any it had before.
        /// </summary>
        public void RegisterMatchCallback(Action<string, IEnumerable<WinEventData>> onMatch)
        {
            foreach (var pattern in _patterns)
            {
                pattern.RegisterMatchCallback(onMatch);
            }
        }

        private void TestPatterns(WinEventData data)
        {
            foreach (var pattern in _patterns)
            {
                pattern.Test(data);
            }
        }

        private bool Filter(WinEventData data)
        {
            // A null filter lets every event through.
            return _processFilter == null || _processFilter(data.ProcessName, data.ProcessId);
        }
    }
}
