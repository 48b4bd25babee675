using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Tobii.Voucher.Client;
using Tobii.Voucher.Client.Scramble;
using Xunit;

namespace Tobii.Voucher.Client.Tests
{
    public class VoucherClientTests
    {
        private static readonly VoucherRequest Request = new VoucherRequest("SN1", "T", "MA", "PQ", "S");

        [Fact]
        public async Task RequestDataPostsTheEncryptedScrambledPackageAndReadsTheVoucherContract()
        {
            const string seed = "xy", key = "0123456789abcdefXYZ";
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/voucher/");
                listener.Start();
                string method = null, contentType = null, token = null, body = null;
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    method = context.Request.HttpMethod;
                    contentType = context.Request.ContentType;
                    token = context.Request.QueryString["p"];
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    var reply = Encoding.UTF8.GetBytes("{\"message\":\"Hello\",\"link\":\"http://127.0.0.1/offer\",\"show\":true,\"iconImg\":\"icon.png\",\"campaignId\":\"c7\"}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                });

                var client = new VoucherClient();
                client.Init("http://127.0.0.1:" + port + "/voucher/?p={0}", seed, key);
                var contract = await client.RequestData<VoucherContract>(Request);
                await serve;

                Assert.Equal("POST", method);
                Assert.Equal("application/json", contentType);
                var json = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(body), XmlDictionaryReaderQuotas.Max));
                Assert.Equal(token, (string)json.Element("package"));
                // The listener understands the package as one of the code's own header/packet
                // algorithm pairs, encrypted with the shared key.
                var builder = new ScrambleStringBuilder();
                var known = from h in Enum.GetValues(typeof(VoucherHeaderAlgorithmV2)).Cast<VoucherHeaderAlgorithmV2>()
                            from p in Enum.GetValues(typeof(VoucherPackageAlgorithm)).Cast<VoucherPackageAlgorithm>()
                            select StringCipherProvider.Encrypt(builder.GetScrambledString(Request, seed, h, p), key);
                Assert.Contains(token, known.ToList());

                Assert.Equal("Hello", contract.Message);
                Assert.Equal("http://127.0.0.1/offer", contract.Link);
                Assert.True(contract.Show);
                Assert.Equal("icon.png", contract.IconImg);
                Assert.Equal("c7", contract.CampaignId);
            }
        }

        [Theory]
        [InlineData(VoucherHeaderAlgorithmV2.ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform_Secret, VoucherPackageAlgorithm.StraightForward,
            "1020103020102" + "1MSTPSxANQy1")]
        [InlineData(VoucherHeaderAlgorithmV2.Secret_ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform, VoucherPackageAlgorithm.StraightReverse,
            "5020201030201" + "3M1TQSyANPxS")]
        [InlineData(VoucherHeaderAlgorithmV2.PlatformSubPlatform_ETSerialNumber_Secret_ManufacturerServiceTag, VoucherPackageAlgorithm.Reverse,
            "8020103020201" + "21ANQyMSTPSx")]
        public void ScrambledStringIsTheHeaderOfLengthsThenTheInterleavedFields(VoucherHeaderAlgorithmV2 header, VoucherPackageAlgorithm packet, string expected)
        {
            Assert.Equal(expected, new ScrambleStringBuilder().GetScrambledString(Request, "xy", header, packet));
        }

        [Fact]
        public void CipherUsesTheFirstSixteenKeyBytesAndGivesAUrlToken()
        {
            var token = StringCipherProvider.Encrypt("10201030201021MSTPSxANQy1", "0123456789abcdef");

            Assert.Equal(token, StringCipherProvider.Encrypt("10201030201021MSTPSxANQy1", "0123456789abcdefXYZ"));
            Assert.NotEqual(token, StringCipherProvider.Encrypt("10201030201021MSTPSxANQy1", "0123456789abcdeX"));
            Assert.DoesNotContain(token, c => c == '+' || c == '/' || c == '=');
        }

        [Fact]
        public async Task RequestDataWithoutAKeyThrowsBeforePosting()
        {
            var client = new VoucherClient();
            client.Init("http://127.0.0.1:1/voucher/?p={0}", "xy", null);

            await Assert.ThrowsAsync<NullReferenceException>(() => client.RequestData<VoucherContract>(Request));
        }
    }
}
