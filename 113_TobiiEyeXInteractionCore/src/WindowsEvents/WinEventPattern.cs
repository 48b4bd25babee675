/*
 * Recognises a named sequence of window events, where each rule in order must accept one event.
 * Each event passed to Test can start a new tentative match when the first rule accepts it, and it
 * also advances every unexpired tentative match whose next rule accepts it. A match that has
 * accepted one event per rule is handed to the registered callback with its events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Interaction.Core.WindowsEvents
{
    public class WinEventPattern
    {
        /// <summary>
        /// What a rule sees: the event under test plus the first and the last events already in the
        /// tentative match.
        /// </summary>
        public class Source
        {
            private readonly WinEventData _current;
            private readonly WinEventData _first;
            private readonly WinEventData _previous;

            public Source(WinEventData current, WinEventData first = null, WinEventData previous = null)
            {
                _current = current;
                _first = first;
                _previous = previous;
            }

            public WinEventData Current
            {
                get { return _current; }
            }

            public bool IsSameAsFirst()
            {
                // False whenever either event is missing, so these checks never hold while the
                // first rule is being tested.
                return _first != null && _current != null && _first.WindowHandle == Current.WindowHandle;
            }

            public bool IsSameAsPrevious()
            {
                return _previous != null && _current != null && _previous.WindowHandle == Current.WindowHandle;
            }
        }

        /// <summary>
        /// A partly matched sequence; it expires 200 ms after creation, however recently it
        /// advanced.
        /// </summary>
        private class PatternTentativeMatch
        {
            private const int DeferedResetTimeout = 200;

            private readonly IList<Func<Source, bool>> _rules;
            private readonly List<WinEventData> _matches;
            private readonly DateTime _started;

            public PatternTentativeMatch(WinEventData data, IList<Func<Source, bool>> rules)
            {
                _rules = rules;
                _matches = new List<WinEventData>();
                _matches.Add(data);
                _started = DateTime.UtcNow;
            }

            public bool IsActive
            {
                get { return (DateTime.UtcNow - _started) < TimeSpan.FromMilliseconds(DeferedResetTimeout); }
            }

            public bool IsComplete
            {
                // Complete once it holds exactly one event per rule.
                get { return _matches.Count > 0 && _matches.Count == _rules.Count; }
            }

            public WinEventData Previous
            {
                get { return GetItem(_matches.Count - 1); }
            }

            public WinEventData First
            {
                get { return GetItem(0); }
            }

            public IEnumerable<WinEventData> Matches
            {
                get { return _matches; }
            }

            public bool Test(WinEventData data)
            {
                // The next rule to try is indexed by the count of events matched so far. Callers
                // must not test a complete match, or the index runs past the rules.
                if (_rules[_matches.Count].Invoke(new Source(data, First, Previous)))
                {
                    _matches.Add(data);
                    return true;
                }
                return false;
            }

            private WinEventData GetItem(int index)
            {
                if (index < 0 || index >= _matches.Count)
                {
                    return null;
                }
                return _matches[index];
            }
        }

        private readonly string _name;
        private readonly IList<Func<Source, bool>> _templateList;
        private readonly Func<Source, bool> _firstTemplate;
        private readonly List<PatternTentativeMatch> _matchList;
        private Action<string, IEnumerable<WinEventData>> _onMatch;

        private WinEventPattern(string name, IList<Func<Source, bool>> templateList)
        {
            _name = name;
            _templateList = templateList;
            // First throws on an empty list, so Create needs at least one rule.
            _firstTemplate = templateList.First();
            _matchList = new List<PatternTentativeMatch>();
        }

        public static WinEventPattern Create(string name, params Func<Source, bool>[] templates)
        {
            return new WinEventPattern(name, templates);
        }

        /// <summary>
        /// Events that fail a rule do not break a tentative match; it simply waits for a later
        /// event until it expires. With rules [A, B], an event passing A opens a match, and a later
        /// event passing B within 200 ms completes it.
        /// </summary>
        public void Test(WinEventData data)
        {
            if (data == null)
            {
                return;
            }

            // we create a copy to safely iterate over the list and remove item from it
            var copy = _matchList.ToArray();

            if (_firstTemplate(new Source(data)))
            {
                var match = new PatternTentativeMatch(data, _templateList);
                // A one-rule pattern completes on the event that starts it and is never stored.
                if (match.IsComplete)
                {
                    // start rule matches rest of rules
                    // fire OnMatch 
                    if (_onMatch != null)
                    {
                        this._onMatch(this._name, match.Matches.ToArray());
                    }
                }
                else
                {
                    _matchList.Add(match);
                }
            }

            // copy was taken before the new match was added, so the event that started a match is
            // not tested against that match's second rule.
            foreach (var match in copy)
            {
                // remove old tentative matches
                if (!match.IsActive)
                {
                    _matchList.Remove(match);
                    continue;
                }
                else
                {
                    if (match.Test(data))
                    {
                        if (match.IsComplete)
                        {
                            _matchList.Remove(match);
                            // fire OnMatch
                            if (_onMatch != null)
                            {
                                this._onMatch(this._name, match.Matches.ToArray());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only one callback is kept; a later call replaces the earlier one.
        /// </summary>
        public void RegisterMatchCallback(Action<string, IEnumerable<WinEventData>> onMatch)
        {
            _onMatch = onMatch;
        }
    }
}
