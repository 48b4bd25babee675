using System;
using LibMpsseWrapper;
using Xunit;

namespace LibMpsseWrapper.Tests
{
    public class LibMpsseSpiTests
    {
        [Fact]
        public void SpiCallsOutsideWindowsThrowBeforeLoadingTheNativeLibrary()
        {
            Assert.Throws<PlatformNotSupportedException>(() => LibMpsseSpi.SPI_GetNumChannels(out _));
            Assert.Throws<PlatformNotSupportedException>(() => LibMpsseSpi.SPI_Write(IntPtr.Zero, new byte[1], 1, out _, 0));
        }
    }
}
