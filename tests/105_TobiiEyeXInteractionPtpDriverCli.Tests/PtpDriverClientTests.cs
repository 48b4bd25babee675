using System;
using System.Runtime.InteropServices;
using Tobii.EyeX.Interaction.PtpDriverClient;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.EyeX.Interaction.PtpDriverClient.Exceptions;
using Xunit;

namespace Tobii.EyeX.Interaction.PtpDriverClient.Tests
{
    public class PtpDriverClientTests
    {
        private static int[] Marshalled<T>(T value)
        {
            var helper = new ManagedToNativeHelper<T>(value);
            var buffer = Marshal.AllocHGlobal(helper.NativeSize);
            try
            {
                Marshal.StructureToPtr(helper.NativeValue, buffer, false);
                var result = new int[helper.NativeSize / 4];
                Marshal.Copy(buffer, result, 0, result.Length);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void StartAndStopPayloadsMarshalAsTheDriverLayoutInHimetric()
        {
            Assert.Equal(new[] { 1, 500, 300, 250, 5 }, Marshalled(new GestureDetectionStartStopPayload(500, 300, 2.5, 50)));
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, Marshalled(new GestureDetectionStartStopPayload()));
            Assert.Equal(new[] { 1 }, Marshalled(GestureRecognizerMode.ThresholdSmallMovements));
        }

        private class FlushCode : FlushCommand
        {
            public FlushCode() : base(null) { }
            public uint Code => FunctionControlCode;
        }

        [Fact]
        public void CommandsUseKeyboardDeviceBufferedAnyAccessControlCodes()
        {
            Assert.Equal(0xB3FC4u, new FlushCode().Code);
        }

        [Fact]
        public void FactoryReportsTheDriverMissingWhenNoDeviceInterfaceCanBeListed()
        {
            var nameService = new PtpDeviceNameService();
            var factory = new PtpCommunicatorFactory(nameService);

            Assert.Equal(CreateStatus.DriverNotAvailable, factory.VerifyCanCreate());
            var ex = Assert.Throws<PtpDriverNotAvailableException>(() => factory.Create());
            Assert.NotNull(ex.InnerException);
            Assert.Same(nameService.LastError, ex.InnerException);
        }
    }
}
