/*
 * Sends a voucher request to a configured endpoint and returns the parsed reply. RequestData
 * scrambles the request with the shared seed, then encrypts it with the shared key. It puts the
 * ciphertext into both the URL and a JSON body, POSTs it, and deserializes the JSON reply as
 * TResponse. Init stores the settings RequestData reads, so it must be called first.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Tobii.Voucher.Client.Scramble;

namespace Tobii.Voucher.Client
{
    public class VoucherClient : IVoucherClient
    {
        private readonly IScrambleStringBuilder _scrambleStringBuilder;
        string _uri;
        string _sharedSeed;
        string _sharedKeyForEncryption;

        public VoucherClient()
        {
            _scrambleStringBuilder = new ScrambleStringBuilder();
        }

        public void Init(string uri, string sharedSeed, string sharedKeyForEncryption)
        {
            _uri = uri;
            _sharedSeed = sharedSeed;
            _sharedKeyForEncryption = sharedKeyForEncryption;
        }

        public async Task<TResponse> RequestData<TResponse>(VoucherRequest voucherRequest) where TResponse : class
        {
            var packet = _scrambleStringBuilder.GetScrambledString(voucherRequest, _sharedSeed);
            // Encrypt returns an empty string when encryption throws, so the next check covers
            // both an empty packet and a failed encryption.
            string encryptedPacket = string.IsNullOrEmpty(packet) ? string.Empty : StringCipherProvider.Encrypt(packet, _sharedKeyForEncryption);

            if (string.IsNullOrEmpty(encryptedPacket))
            {
                throw new NullReferenceException("Can't create package");
            }

            // _uri is a composite format string: {0} receives the ciphertext, and stray braces
            // make Format throw.
            var url = string.Format(_uri, encryptedPacket);                       

            byte[] response;
            // This sets a process-wide ServicePointManager value, so it also affects later
            // connections in the same process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
            using (var webClient = new WebClient())
            {
                webClient.Headers = new WebHeaderCollection { { "Content-Type", "application/json" } };
                
                string body = "{\"package\":\"" + encryptedPacket + "\"}";
                byte[] parameters = Encoding.UTF8.GetBytes(body);
                webClient.Encoding = Encoding.UTF8;

                response = await webClient.UploadDataTaskAsync(new Uri(url), "POST", parameters).ConfigureAwait(false);
            }  

            return DeserializeResponse<TResponse>(response);
        }

        /// <summary>
        /// The as cast yields null instead of throwing when the object read is not a TResponse.
        /// </summary>
        private TResponse DeserializeResponse<TResponse>(byte[] data) where TResponse : class
        {
            var stringData = Encoding.UTF8.GetString(data);

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(stringData)))
            {
                return new DataContractJsonSerializer(typeof(TResponse)).ReadObject(stream) as TResponse;
            }
        }
    }
}
