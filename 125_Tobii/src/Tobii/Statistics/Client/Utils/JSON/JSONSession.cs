/*
 * Turns one session header and its entries into JSON-ready objects and serializes them as one
 * document with header and data members.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.JSON
{
    public class JSONSession
    {
        public JSONSessionHeader Header { get; private set; }
        public List<JSONSessionEntry> Data { get; private set;}

        public JSONSession(ISessionHeader header, IEnumerable<Common.Sessions.Entry> entries) 
        {
            Header = new JSONSessionHeader(header);

            Data = new List<JSONSessionEntry>();

            // Entries are converted in order, and an empty sequence yields an empty data list.
            foreach (var entry in entries)
            {
                Data.Add(new JSONSessionEntry(entry));
            }
        }

        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public override string ToString()
        {
            // Uses camel-case names and drops nulls, so an entry without arguments has no args
            // member; the private settings field itself is not serialized.
            return JsonConvert.SerializeObject(this, _jsonSerializerSettings);
        }
    }
}
