/*
 * Implements IStatistics without storing or sending anything: each recorded entry is only passed
 * on to OnRecord subscribers, and Dispose and Close only raise their events with null event args.
 * Its timer reads the real UTC clock and the local time zone.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Filters.External;
using Tobii.Statistics.Client.Utils.JSON;
using Tobii.Statistics.Client.Utils.Timer;

namespace Tobii.Statistics.Client.Utils
{
    public class DummyStatistics : IStatistics
    {
        private readonly bool _print;
        private readonly GenericTimer _timing;

        public Level RecordingLevel { get; set; }
        public ITimer Timer { get { return _timing; } }

        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public DummyStatistics(bool print = false)
        {
            _print = print;
            _timing = new GenericTimer();
        }

        public event EventHandler OnDispose;
        public event EventHandler OnClose;
        public event EventHandler<EntryDetectedEvent> OnRecord;

        public void Dispose()
        {
            // The null-conditional invoke means these calls do nothing when no handler is
            // attached.
            OnDispose?.Invoke(this, null);
        }

        public void Record(Entry entry)
        {
            if(_print)
            {
                var jsonData = new JSONSessionEntry(entry);
                var json = JsonConvert.SerializeObject(jsonData);
            }

            // Raised synchronously on the caller's thread, with the entry wrapped in an
            // EntryDetectedEvent.
            OnRecord?.Invoke(this, new EntryDetectedEvent(entry));
        }

        public void Close()
        {
            OnClose?.Invoke(this, null);
        }
    }
}
