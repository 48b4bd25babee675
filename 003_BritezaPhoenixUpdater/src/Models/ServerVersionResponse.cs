/*
 * Maps the server's JSON version reply, keyed version, url and checksum, onto three string
 * properties the workers read.
 */
using Newtonsoft.Json;
using System;

namespace Briteza.Phoenix.Updater.Models
{
    internal class ServerVersionResponse
    {
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("checksum")]
        public string Checksum { get; set; }
    }
}
