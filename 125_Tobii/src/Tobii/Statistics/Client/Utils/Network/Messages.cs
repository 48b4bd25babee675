/*
 * Message shapes for APIConnection: outgoing requests carry a sub path kept out of the JSON body,
 * and replies carry a status, an optional reason and the raw text.
 */
using System;
using Newtonsoft.Json;

namespace Tobii.Statistics.Client.Utils.Network
{
    public class BaseIncoming
    {
        public enum IncomingStatus { Unknown, Ok, Fail }

        /// <summary>
        /// When a reply has no status, Status stays Unknown, which IsOK treats as not OK.
        /// </summary>
        public IncomingStatus Status { get; set; }
        public string Reason { get; set; }
        public string RawJSONString { get; set; }

        public bool IsOK()
        {
            return Status == IncomingStatus.Ok;
        }
    }

    public class AuthenticatedOutgoing : BaseOutgoing
    {
        public AuthenticatedOutgoing(Guid iam, string subpath) : base(subpath)
        {
            // Serialized as iam, with the GUID in hyphenated form.
            Iam = iam.ToString();
        }

        public string Iam { get; set; }
    }

    public abstract class BaseOutgoing
    {
        protected BaseOutgoing(string subpath)
        {
            SubPath = subpath;
        }

        [JsonIgnore]
        public string SubPath { get; set; }
    }

    public class DataIncoming<T> : BaseIncoming
    {
        public T Data { get; set; }
    }
}
