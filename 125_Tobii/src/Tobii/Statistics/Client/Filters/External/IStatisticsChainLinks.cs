/*
 * Provides decorator filters for IStatistics: each wraps a parent, decides whether and where to
 * pass an entry on, and through BaseFilter forwards Record, Dispose, RecordingLevel and Timer to
 * it by default. Filters stack into chains, and DoubleFilter and LeftRightFilter fan one entry out
 * to two branches. Several filters keep the last entry or a buffer and guard it with a lock.
 * Disposal travels down to each parent unless a CloseInhibitionFilter stops it.
 */
using System;
using System.Linq;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Filters.External
{
    /// <summary>
    /// Passes an entry on only when its arguments differ from the last ones passed for its ID; the
    /// first entry for an ID always passes. Arguments are compared as sets, so order and repeats
    /// are ignored: after [1, 2], [2, 1] is dropped, while [1, 1] after [1, 2] passes. Null after
    /// non-null, or the reverse, passes; two nulls do not.
    /// </summary>
    public class ArgsChangeFilter : BaseFilter
    {
        /// <summary>
        /// Holds the arguments last forwarded per ID; it is also the lock object, and the parent is
        /// called while the lock is held.
        /// </summary>
        internal readonly System.Collections.Generic.Dictionary<string, object[]> Last =
            new System.Collections.Generic.Dictionary<string, object[]>();

        public ArgsChangeFilter(IStatistics parent) : base(parent)
        {
        }

        private void Update(Entry entry)
        {
            Last[entry.ID] = entry.Arguments;
            Parent.Record(entry);
        }

        public override void Record(Entry entry)
        {
            lock (Last)
            {
                object[] current;
                if (!Last.TryGetValue(entry.ID, out current))
                {
                    Update(entry);
                    return;
                }

                if (entry.Arguments == null && current == null)
                    return;

                if (entry.Arguments != null && current != null)
                {
                    if (entry.Arguments.Length != current.Length)
                    {
                        Update(entry);
                        return;
                    }

                    if (!new System.Collections.Generic.HashSet<object>(entry.Arguments).SetEquals(current))
                    {
                        Update(entry);
                    }

                    return;
                }

                Update(entry);
            }
        }
    }

    public class BaseFilter : IStatistics
    {
        protected IStatistics Parent;

        public BaseFilter(IStatistics parent)
        {
            Parent = parent;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only this method reaches the parent on dispose, so subclasses override it to stop,
        /// extend or redirect disposal; the flag is not read here.
        /// </summary>
        protected virtual void Dispose(bool x)
        {
            Parent.Dispose();
        }

        public virtual void Record(Entry entry)
        {
            Parent.Record(entry);
        }

        public Level RecordingLevel
        {
            get { return Parent.RecordingLevel; }
        }

        public ITimer Timer
        {
            get { return Parent.Timer; }
        }
    }

    /// <summary>
    /// Disposing this wrapper leaves the parent open, so a sink shared by several branches can be
    /// wrapped on all but one and disposed once.
    /// </summary>
    internal class CloseInhibitionFilter : BaseFilter
    {
        public CloseInhibitionFilter(IStatistics parent) : base(parent)
        {
        }

        protected override void Dispose(bool x)
        {
            //NOP to not dispose;
        }
    }

    public class DatarateLimitFilter : BaseFilter
    {
        private readonly double _mbPerHour;
        private readonly DateTime _startTime;
        private long _recorded;

        public DatarateLimitFilter(IStatistics parent, double mbPerHour) : base(parent)
        {
            _startTime = DateTime.UtcNow;
            _mbPerHour = mbPerHour;
        }

        /// <summary>
        /// The budget grows with run time: (elapsed minutes / 60 + 1) times mbPerHour MiB, so at 1
        /// MB per hour after 30 minutes it is 1.5 × 1,048,576 = 1,572,864. Once the running
        /// estimate passes it, entries are dropped until time raises the budget again.
        /// </summary>
        public override void Record(Entry entry)
        {
            var id = entry.ID;
            var args = entry.Arguments ?? new object[] {};
            var maxSize = (DateTime.UtcNow - _startTime).TotalMinutes/60 + 1;
            maxSize *= _mbPerHour*1024*1024;

            if (_recorded > maxSize)
                return;
            lock (this)
            {
                // The estimate counts characters, not encoded bytes: 10 for the time, the ID
                // length, and each argument's text length plus 1, or 1 for a null. ID app.x with
                // arguments [42, null] gives 10 + 5 + 3 + 1 = 19.
                var entrySize = 10; //=== Time (DateTime Tick) ===
                entrySize += id.Length;
                entrySize += args.Sum(x => x == null ? 1 : x.ToString().Length + 1);
                _recorded += entrySize;
                Parent.Record(entry);
            }
        }
    }

    public class EntryDetectedEvent : EventArgs
    {
        private readonly Entry _entry;

        public EntryDetectedEvent(Common.Sessions.Entry entry)
        {
            _entry = entry;
        }

        public Common.Sessions.Entry Entry
        {
            get { return _entry; }
        }
    }

    public class DetectIDsFilter : BaseFilter
    {
        /// <summary>
        /// Starting with an empty handler lets Record raise the event without a null check;
        /// handlers run before the entry is passed on.
        /// </summary>
        public event EventHandler<EntryDetectedEvent> DetectionEvent = (a, b) => { };
        private readonly string[] _IDs;

        public DetectIDsFilter(IStatistics parent, string[] IDs) : base(parent)
        {
            _IDs = IDs ?? new string[0];
        }

        public override void Record(Entry entry)
        {
            if (_IDs.Contains(entry.ID))
                DetectionEvent(this, new EntryDetectedEvent(entry));
            Parent.Record(entry);
        }
    }

    public class DoubleFilter : BaseFilter
    {
        protected readonly IStatistics Left;
        protected readonly IStatistics Right;

        /// <summary>
        /// The parent is the left branch, so RecordingLevel and Timer come from it; Record goes to
        /// left then right, and Dispose disposes both.
        /// </summary>
        public DoubleFilter(IStatistics left, IStatistics right)
            : base(left) //=== NO deeper filter possible ===
        {
            Left = left;
            Right = right;
        }

        public override void Record(Entry entry)
        {
            Left.Record(entry);
            Right.Record(entry);
        }

        protected override void Dispose(bool x)
        {
            Left.Dispose();
            Right.Dispose();
        }
    }

    public class LeftRightFilter : DoubleFilter
    {
        private readonly string[] _rightIDs;

        public LeftRightFilter(IStatistics left, IStatistics right, string[] rightIDs) : base(left, right)
        {
            _rightIDs = rightIDs;
        }


        public override void Record(Entry entry)
        {
            if (_rightIDs.Contains(entry.ID))
                Right.Record(entry);
            else
                Left.Record(entry);
        }
    }

    public class PermissionCheckFilter : BaseFilter
    {
        public PermissionCheckFilter(IStatistics parent) : base(parent)
        {
        }

        public override void Record(Entry entry)
        {
            // The parent's level is read on every call, so a later change applies to the next
            // entry.
            if (entry.Level > Parent.RecordingLevel)
                return;
            Parent.Record(entry);
        }
    }

    public class RemoveByIDFilter : BaseFilter
    {
        private readonly string[] _IDs;

        public RemoveByIDFilter(IStatistics parent, string[] IDs) : base(parent)
        {
            _IDs = IDs ?? new string[0];
        }

        public override void Record(Entry entry)
        {
            lock (this)
            {
                if (_IDs.Contains(entry.ID))
                    return;
            }

            Parent.Record(entry);
        }
    }

    public class RemoveDirectDuplicatesFilter : BaseFilter
    {
        private Entry _last;

        public RemoveDirectDuplicatesFilter(IStatistics parent) : base(parent)
        {
        }

        /// <summary>
        /// Drops an entry equal to the one just before it: same ID and, position by position,
        /// arguments both null or Equals each other; unlike ArgsChangeFilter, order matters, and
        /// time is not compared. The finally block stores every entry as the new last one and
        /// forwards it unless marked for removal, so each early return means keep.
        /// </summary>
        public override void Record(Entry entry)
        {
            lock (this)
            {
                var remove = false;
                try
                {
                    if (_last == null)
                        return;
                    if (_last.ID != entry.ID)
                        return;

                    //=== Check arguments ===
                    if (_last.Arguments == null)
                    {
                        if (entry.Arguments == null)
                            remove = true;
                        return;
                    }

                    if (entry.Arguments == null || _last.Arguments.Length != entry.Arguments.Length)
                        return;

                    for (var x = 0; x < _last.Arguments.Length; x++)
                    {
                        var a = _last.Arguments[x];
                        if (a == null && entry.Arguments[x] != null)
                            return;
                        if (a != null && entry.Arguments[x] == null)
                            return;
                        if (a == null)
                            continue;

                        if (!a.Equals(entry.Arguments[x]))
                            return;
                    }

                    remove = true;
                }
                finally
                {
                    _last = entry;
                    if (!remove)
                        Parent.Record(entry);
                }
            }
        }
    }

    public class RemovePairsFilter : BaseFilter
    {
        private Entry _last;

        public RemovePairsFilter(IStatistics parent) : base(parent)
        {
        }

        /// <summary>
        /// Holds back one entry and forwards it when a different one arrives; the same instance
        /// twice in a row cancels both. For A, A, B, C the two A's cancel, B is forwarded when C
        /// comes, and C stays held.
        /// </summary>
        public override void Record(Entry entry)
        {
            lock (this)
            {
                if (_last == null)
                {
                    _last = entry;
                    return;
                }

                if (ReferenceEquals(_last, entry))
                {
                    _last = null;
                    return;
                }

                Parent.Record(_last);
                _last = entry;
            }
        }
    }

    public class StoreEventForTimeAndDumpOnCloseFilter : BaseFilter
    {
        private readonly double _timeInMS;
        private readonly System.Collections.Generic.LinkedList<Entry> _store = new System.Collections.Generic.LinkedList<Entry>();

        public StoreEventForTimeAndDumpOnCloseFilter(IStatistics parent, double timeInS) : base(parent)
        {
            _timeInMS = timeInS * 1000;
        }

        /// <summary>
        /// Keeps only entries whose Time lies within the window before the parent timer's now,
        /// trimming from the oldest; nothing is forwarded here. Trimming stops at the first entry
        /// still inside the window, so a later-added entry with an older stamp stays until it
        /// reaches the front.
        /// </summary>
        public override void Record(Entry entry)
        {
            lock (_store)
            {
                _store.AddLast(entry);
                while (true)
                {
                    var first = _store.First;
                    if (first == null)
                        return;
                    if ((Parent.Timer.UTCTimeNow() - first.Value.Time).TotalMilliseconds <= _timeInMS)
                        return;
                    _store.RemoveFirst();
                }
            }
        }

        /// <summary>
        /// Writes the buffer to the parent between start and end marker entries, the start one
        /// carrying the count, then empties it.
        /// </summary>
        public void Flush()
        {
            lock (_store)
            {
                Parent.Record("meta.filter.storeevent.flush.start", Level.GeneralStats, _store.Count);
                foreach (var instance in _store)
                    Parent.Record(instance);
                Parent.Record("meta.filter.storeevent.flush.end", Level.GeneralStats);
                _store.Clear();
            }
        }

        protected override void Dispose(bool disposing)
        {
            Flush();
            Parent.Dispose();
        }
    }

    public class TimesliceFilter : BaseFilter
    {
        private readonly double _secondsToRecord;
        private readonly double _inSecondsTime;
        private readonly DateTime _start;

        public TimesliceFilter(IStatistics parent,
            double secondsToRecord,
            double inSecondsTime) : base(parent)
        {
            _secondsToRecord = secondsToRecord;
            _inSecondsTime = inSecondsTime;
            _start = DateTime.UtcNow;
        }

        public override void Record(Entry entry)
        {
            // Records only during the first secondsToRecord of each inSecondsTime period since
            // construction: with 10 and 60, at 65 s the remainder is 5 and the entry passes, while
            // at 30 s it is dropped.
            var diff = (DateTime.UtcNow - _start).TotalSeconds;
            diff %= _inSecondsTime;
            if (diff < _secondsToRecord)
                Parent.Record(entry);
        }
    }
}
