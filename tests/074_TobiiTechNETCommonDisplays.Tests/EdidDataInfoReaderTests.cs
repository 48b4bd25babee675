using System;
using System.Text;
using Tobii.Tech.NETCommon.Displays;
using Xunit;

namespace Tobii.Tech.NETCommon.Displays.Tests
{
    public class EdidDataInfoReaderTests
    {
        /// <summary>
        /// A made-up EDID base block: 53 x 30 cm, preferred mode 1920 x 1080, serial text "TST12345".
        /// </summary>
        private static byte[] MadeUpEdid()
        {
            var edid = new byte[128];
            new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 }.CopyTo(edid, 0);
            new byte[] { 0x52, 0x74, 0x34, 0x12, 0x04, 0x03, 0x02, 0x01, 0x10, 0x1E }.CopyTo(edid, 8);
            edid[21] = 53;
            edid[22] = 30;
            // Detailed timing: pixel clock 148.5 MHz, 1920 (0x780) by 1080 (0x438) active pixels.
            edid[54] = 0x02;
            edid[55] = 0x3A;
            edid[56] = 0x80;
            edid[58] = 0x70;
            edid[59] = 0x38;
            edid[61] = 0x40;
            // Display serial number descriptor.
            new byte[] { 0x00, 0x00, 0x00, 0xFF, 0x00 }.CopyTo(edid, 72);
            Encoding.ASCII.GetBytes("TST12345\n    ").CopyTo(edid, 77);
            return edid;
        }

        [Fact]
        public void ParsesSizeResolutionSerialAndIdentifiersFromTheRegistry()
        {
            const string instanceId = @"DISPLAY\TST0001\1&2a3b4c&0&UID4352";
            var key = @"SYSTEM\CurrentControlSet\Enum\" + instanceId + @"\Device Parameters";
            using (var parameters = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key))
            {
                parameters.SetValue("EDID", MadeUpEdid());
            }

            try
            {
                var reader = new EdidDataInfoReader();
                var info = reader.ReadEdidDataInfo(instanceId);

                Assert.Equal(new Mathematics.Size(53, 30), info.MonitorSizeHint);
                Assert.Equal(new Mathematics.Size(1920, 1080), info.NativeResolution);
                Assert.Equal("TST12345", info.MonitorSerialNumber);
                Assert.Equal(new byte[] { 0x04, 0x03, 0x02, 0x01, 0x10, 0x1E }, info.EyeTrackerIdentifierBytes);
                Assert.Equal("5274341204030201101E", info.GetMonitorIdentifierBase64EncodedString());

                // The path form that display configuration reports leads to the same block.
                Assert.Equal(MadeUpEdid(), reader.ReadRawEdidDataInfo(@"\\?\DISPLAY#TST0001#1&2a3b4c&0&UID4352#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}"));
                Assert.Null(reader.ReadEdidDataInfo(@"DISPLAY\TST0001\missing"));
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Enum\DISPLAY\TST0001", false);
            }
        }

        [Fact]
        public void ABlockShorterThan128BytesGivesNoInfoAndAMissingSerialDescriptorAnEmptySerial()
        {
            Assert.Null(EdidDataInfoReader.Parse(new byte[100]));

            var edid = MadeUpEdid();
            edid[75] = 0xFC;
            Assert.Equal(string.Empty, EdidDataInfoReader.Parse(edid).MonitorSerialNumber);
        }
    }
}
