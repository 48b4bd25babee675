/*
 * Sends requests to the help-desk API for the troubleshooter. Files are uploaded first, one at a
 * time, to obtain upload tokens. Those tokens are then attached to a new request, or to a comment
 * on an existing one. Each call runs in a Task.Run with a fresh ZendeskClient pointed at a single
 * endpoint, and the cancellation token is passed only to Task.Run. A new request carries a form id
 * plus software, version, hardware and OS custom fields from CustomerSupportHelper. Each request
 * body is logged as JSON before it is sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Logging;
using ZendeskApi.Client;
using ZendeskApi.Contracts;
using ZendeskApi.Contracts.Models;
using ZendeskApi.Contracts.Requests;
// ReSharper disable InconsistentNaming

namespace Tobii.EyeX.Troubleshoot.ZendeskApi
{
    internal class TobiiCustomerSupport
    {
        public async Task<long?> CreateNewTicket(CancellationToken cancellationToken, string email, string subject, string description, string[] attachments, string hardwareProduct)
        {
            // With no attachments no upload call is made, and the request is created with an empty
            // token list, which CreateNewRequestTask skips.
            string[] uploadTokens = new string[0];
            if (attachments.Length > 0)
                uploadTokens = await UploadFileTask(cancellationToken, email, attachments);
            return await CreateNewRequestTask(cancellationToken, email, subject, description, uploadTokens, hardwareProduct);
        }

        public async Task<long?> UploadLogFileToTicketTask(CancellationToken cancellationToken, long ticketId, string email, string description, string[] attachments)
        {
            // Returns null without calling the ticket endpoint when there is nothing to attach or
            // no file uploaded.
            if (attachments.Length == 0)
                return null;
            var uploadTokens = await UploadFileTask(cancellationToken, email, attachments);
            if (uploadTokens.Length == 0)
                return null;
            return await AddAttachmenToTicketTask(cancellationToken, email, ticketId, description, uploadTokens );
        }

        private readonly int _formId = 235245;
        private readonly string _contentType = "application/octet-stream";
        private readonly string _newRequestUrl = "https://helpdesk.example/api/v2/requests.json";
        private readonly string _uploadFileRequestUrl = "https://helpdesk.example/api/v2/uploads.json";
        private readonly string _updateRequestUrlFormatter = "https://helpdesk.example/api/v2/requests/{0}.json";
        /// <summary>
        /// Custom field ids; each value is cast to long as the field Id.
        /// </summary>
        private enum CustomFields
        {
            Setup = 28061989,
            SWProduct = 28066309,
            HWProduct = 28212345,
            OS = 28212365,
            TobiiSoftwareVersion = 44358485
        }
        /// <summary>
        /// Tag values per custom field. New requests use the first SWProduct entry, and version
        /// values follow the major_minor form that CreateNewRequestTask builds.
        /// </summary>
        private readonly Dictionary<CustomFields, List<string>> _customFieldTags = new Dictionary<CustomFields, List<string>>
        {
            {CustomFields.Setup,new List<string>{
                "desktop_setup",
                "laptop_setup",
                "mobile_setup",
                "other_setup_undefined"
            }},
            {CustomFields.SWProduct,new List<string>{
                "tobii_eyex_",
                "3rd_party_games",
                "3rd_party",
                "tobii_eye_core_tracking",
                "tobii_presence",
                "gamehub",
                "tobii_gaze_overlay"
            }},
            {CustomFields.HWProduct,new List<string>{
                "cyberel_17_r4_with_presence_detection_camera",
                "cyberel_17_r4_w_tobii",
                "msi_gt72",
                "other_unknown_eyetracker",
                "steelseries_sentry",
                "tobii_eyex_controller",
                "4c",
                "_cyberel_r3",
                "cyberel_15_r3",
                "predator_x_27",
                "acer_v_nitro",
                "tobii_vr4_htc_vive",
                "predator_21x",
                "predator_xb251hqt",
                "predator_z301ct"
            }},
            {CustomFields.OS,new List<string>{
                "android",
                "ios",
                "linux",
                "windows__other_",
                "windows_10",
                "windows_7",
                "windows_8",
                "windows_8_1",
                "os_x"
            }},
            {CustomFields.TobiiSoftwareVersion,new List<string>{
                "2_10",
                "2_9",
                "2_8",
                "2_7",
                "2_6",
                "2_5",
                "2_4",
                "2_3",
                "2_2",
                "2_1"
            }}
        };

        private Task<long?> CreateNewRequestTask(CancellationToken cancellationToken, string email, string subject, string description, string[] uploadTokens, string hardwareProduct)
        {
            // Task.Run checks the token only before the delegate starts; if it is already
            // cancelled, awaiting throws TaskCanceledException, while a started post runs to
            // completion.
            return Task.Run(() =>
            {
                var zenClient = new ZendeskClient(new Uri(_newRequestUrl), new ZendeskDefaultConfiguration(null));
                // The requester name is the text before the first '@'; an address without '@'
                // makes Substring throw and the task fault.
                var newRequest = new Request
                {
                    Requester = new TicketRequester()
                    {
                        Name = email.Substring(0, email.IndexOf('@')),
                        Email = email
                    },
                    Subject = subject,
                    Comment = new TicketComment
                    {
                        Body = description
                    }
                };
                // Tokens go on the opening comment only when at least one upload succeeded.
                if (uploadTokens != null && uploadTokens.Length > 0)
                {
                    newRequest.Comment.Uploads = new List<string>(uploadTokens);
                }
                newRequest.FormId = _formId;
                newRequest.CustomFields.Add(new CustomField(){Id = (long)CustomFields.SWProduct,Value = _customFieldTags[CustomFields.SWProduct][0] });
                var customerSupportHelper = new CustomerSupportHelper();
                var version = customerSupportHelper.SoftwareVersion;
                var versions = version.Split('.');
                if (versions.Length > 1)
                {
                    newRequest.CustomFields.Add(new CustomField { Id = (long)CustomFields.TobiiSoftwareVersion, Value = $"{versions[0]}_{versions[1]}"});
                }
                // Without a model name the hardware field is left out; otherwise
                // CustomerSupportHelper turns it into the tag that is sent.
                if (!string.IsNullOrEmpty(hardwareProduct))
                {
                    newRequest.CustomFields.Add(new CustomField { Id = (long)CustomFields.HWProduct, Value = customerSupportHelper.GetProductTag(hardwareProduct) });
                }
                var os = customerSupportHelper.OS;
                if (!string.IsNullOrEmpty(os))
                {
                    newRequest.CustomFields.Add(new CustomField { Id = (long)CustomFields.OS, Value = os });
                }
                this.LogInfo($"Email:{email}  Url:{_newRequestUrl} Content: {SerializeFromObject(newRequest)}");
                // Returns the id the service gave the created request.
                return zenClient.Request.Post(new RequestRequest { Item = newRequest }).Item.Id;
            }, cancellationToken);
        }
        private Task<long?> AddAttachmenToTicketTask(CancellationToken cancellationToken, string email, long ticketId, string description, string[] uploadTokens)
        {
            return Task.Run(() =>
            {
                // The URL carries the ticket id, which is also set on the body.
                var zenClient = new ZendeskClient(new Uri(string.Format(_updateRequestUrlFormatter, ticketId)), new ZendeskDefaultConfiguration(null));
                var updated = new Request
                {
                    Requester = new TicketRequester()
                    {
                        Name = email.Substring(0, email.IndexOf('@')),
                        Email = email
                    },
                    Id = ticketId,
                    Comment = new TicketComment
                    {
                        Body = description
                    }
                };
                // Each token is added to the comment through AddAttachmentToComment.
                if (uploadTokens.Length > 0)
                {
                    Array.ForEach(uploadTokens, (item) => updated.Comment.AddAttachmentToComment(item));
                }
                this.LogInfo($"Email:{email}  Url:{string.Format(_updateRequestUrlFormatter, ticketId)} Content: {SerializeFromObject(updated)}");
                // Put updates the existing request with the new comment and returns its id.
                return zenClient.Request.Put(new RequestRequest { Item = updated}).Item.Id;
            }, cancellationToken);
        }
        private Task<string[]> UploadFileTask(CancellationToken cancellationToken, string email, string[] uploadFileNames)
        {
            return Task.Run(() =>
            {
                var zenClient = new ZendeskClient(new Uri(_uploadFileRequestUrl), new ZendeskDefaultConfiguration(null));
                var uploadTokens = new List<string>();
                foreach (var fileName in uploadFileNames)
                {
                    try
                    {
                        // Missing files are skipped; the result holds tokens only for files that
                        // uploaded, in input order, and may be empty.
                        if (!File.Exists(fileName))
                            continue;
                        var request = new UploadRequest
                        {
                            Item = new ZendeskFile
                            {
                                ContentType = _contentType,
                                FileName = Path.GetFileName(fileName),
                                InputStream = File.OpenRead(fileName)
                            }
                        };
                        this.LogInfo($"Email:{email}  Url:{_uploadFileRequestUrl} Upload file: {fileName}");
                        // The stream is closed whether or not the post succeeds.
                        try
                        {
                            var uploaded = zenClient.Upload.Post(request);
                            uploadTokens.Add(uploaded.Item.Token);
                        }
                        finally
                        {
                            request.Item.InputStream.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one file is logged and the loop goes on, so one bad upload
                        // does not stop the rest.
                        this.LogError(ex.Message);
                    }
                }
                return uploadTokens.ToArray();
            }, cancellationToken);
        }

        /// <summary>
        /// Serializes with DataContractJsonSerializer for the static type T and decodes the bytes
        /// as UTF-8 for the log line.
        /// </summary>
        private static string SerializeFromObject<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                var jsonSerializer = new DataContractJsonSerializer(typeof(T));
                jsonSerializer.WriteObject(ms, obj);
                var bytes = ms.ToArray();
                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
        }
    }
}
