using System.Collections.Generic;
using Tobii.Tech.NETCommon.Eula;
using Xunit;

namespace Tobii.Tech.NETCommon.Eula.Tests
{
    public class EulaTests
    {
        [Fact]
        public void EulaIsAcceptedWhenAcceptedVersionIsAtLeastTheInstalledOne()
        {
            var errors = new List<string>();
            Assert.True(Eula.IsEulaAccepted("3.0.0", "3", (e, msg) => errors.Add(msg)));
            Assert.True(Eula.IsEulaAccepted("3", "3.0.1", (e, msg) => errors.Add(msg)));
            Assert.False(Eula.IsEulaAccepted("3.1", "3.0.5", (e, msg) => errors.Add(msg)));
            Assert.Empty(errors);
        }

        [Fact]
        public void MissingOrInvalidVersionsAreNotAcceptedAndInvalidOnesAreReported()
        {
            var errors = new List<string>();
            Assert.False(Eula.IsEulaAccepted("3", null, (e, msg) => errors.Add(msg)));
            Assert.Empty(errors);

            Assert.False(Eula.IsEulaAccepted("3.x", "3", (e, msg) => errors.Add(msg)));
            Assert.False(Eula.IsEulaAccepted("3", "4.0.0.0.1", (e, msg) => errors.Add(msg)));
            Assert.Equal(2, errors.Count);
            Assert.Contains("Installed EULA version: '3.x'", errors[0]);
            Assert.Contains("Accepted EULA version: '4.0.0.0.1'", errors[1]);
        }

        [Fact]
        public void VersionsCompareOnMajorMinorPatchAndPrintWithoutTrailingZeros()
        {
            Assert.True(EulaVersion.Parse("3.0.0.7") == Eula.CurrentVersion);
            Assert.True(EulaVersion.Parse("2.10") > EulaVersion.Parse("2.9.9"));
            Assert.Equal("3", Eula.CurrentVersion.ToString());
            Assert.Equal("1.0.2", EulaVersion.Parse("1.0.2.0").ToString());
            Assert.Null(EulaVersion.TryParse("1..2"));
        }
    }
}
