using System.Linq;
using Tobii.Cx.Popup.Server.Data;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Xunit;

namespace Tobii.Cx.Popup.Server.Data.Tests
{
    public class DomainModelTests
    {
        [Fact]
        public void EntityRowsBecomeDomainObjectsThroughTheirPropertyTargets()
        {
            var row = software_before_install_command.Createsoftware_before_install_command(3, "setup.exe", true);
            row.arguments = "/q";
            row.order = 2;
            row.software = software.Createsoftware(1, "Suite", false, true);

            var command = new InstallSupportCommand(row);

            Assert.Equal(3, command.Id);
            Assert.Equal("setup.exe", command.Command);
            Assert.Equal("/q", command.Arguments);
            Assert.Equal(2, command.Order);
            Assert.True(command.WaitForExit);
            Assert.Same(row, row.software.software_before_install_command.Single());
        }

        [Fact]
        public void FullVersionIsBuiltFromThePartsThatAreSet()
        {
            var version = new Version { Major = 2, Minor = 1, Build = null, Revision = 5 };
            Assert.Equal(new System.Version(2, 1, 0, 5), version.FullVersion);

            version.FullVersion = new System.Version(1, 2);
            Assert.Equal(-1, version.Build);
            Assert.Equal("1.2", version.VersionAsString);

            version.FullVersion = new System.Version(0, 0, 0, 0);
            Assert.Null(version.FullVersion);
            Assert.Equal(string.Empty, version.VersionAsString);
        }
    }
}
