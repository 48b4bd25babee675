// Stands in for the helpdesk API client's contracts (ZendeskApi.Contracts.*): the request (ticket) with its requester,
// comment and custom fields, the uploaded file, and the request/response envelopes, as 070 uses them.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ZendeskApi.Contracts.Models
{
    [DataContract]
    public class Request
    {
        [DataMember, JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public long? Id { get; set; }

        [DataMember, JsonProperty("requester", NullValueHandling = NullValueHandling.Ignore)]
        public TicketRequester Requester { get; set; }

        [DataMember, JsonProperty("subject", NullValueHandling = NullValueHandling.Ignore)]
        public string Subject { get; set; }

        [DataMember, JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public TicketComment Comment { get; set; }

        [DataMember, JsonProperty("ticket_form_id", NullValueHandling = NullValueHandling.Ignore)]
        public long? FormId { get; set; }

        [DataMember, JsonProperty("custom_fields")]
        public IList<CustomField> CustomFields { get; set; } = new List<CustomField>();
    }

    [DataContract]
    public class TicketRequester
    {
        [DataMember, JsonProperty("name")]
        public string Name { get; set; }

        [DataMember, JsonProperty("email")]
        public string Email { get; set; }
    }

    [DataContract]
    public class TicketComment
    {
        [DataMember, JsonProperty("body")]
        public string Body { get; set; }

        /// <summary>The tokens of uploaded files the comment carries.</summary>
        [DataMember, JsonProperty("uploads", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Uploads { get; set; }

        public void AddAttachmentToComment(string uploadToken)
        {
            (Uploads ?? (Uploads = new List<string>())).Add(uploadToken);
        }
    }

    [DataContract]
    public class CustomField
    {
        [DataMember, JsonProperty("id")]
        public long Id { get; set; }

        [DataMember, JsonProperty("value")]
        public object Value { get; set; }
    }

    /// <summary>
    /// A file to upload: its content is read from InputStream.
    /// </summary>
    public class ZendeskFile
    {
        public string ContentType { get; set; }

        public string FileName { get; set; }

        public Stream InputStream { get; set; }
    }

    public class Upload
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}

namespace ZendeskApi.Contracts.Requests
{
    using ZendeskApi.Contracts.Models;

    public class RequestRequest
    {
        [JsonProperty("request")]
        public Request Item { get; set; }
    }

    public class UploadRequest
    {
        public ZendeskFile Item { get; set; }
    }
}

namespace ZendeskApi.Contracts.Responses
{
    using ZendeskApi.Contracts.Models;

    public class RequestResponse
    {
        [JsonProperty("request")]
        public Request Item { get; set; }
    }

    public class UploadResponse
    {
        [JsonProperty("upload")]
        public Upload Item { get; set; }
    }
}
