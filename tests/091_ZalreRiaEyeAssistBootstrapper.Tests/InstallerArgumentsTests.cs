using System.IO;
using System.Reflection;
using CommandLine;
using Xunit;
using ZalreRia.EyeAssist.Bootstrapper.Arguments;

namespace ZalreRia.EyeAssist.Bootstrapper.Tests
{
    public class InstallerArgumentsTests
    {
        /// <summary>
        /// The parser as BootstrapperApp sets it up, with the installer's exe as the entry assembly
        /// whose company and copyright the help text shows (the test host cannot be that exe).
        /// </summary>
        [Theory]
        [InlineData("ZalreRia.WindowsControl.Bootstrapper")]
        [InlineData("ZalreRia.GazePoint.Bootstrapper")]
        public void A_bad_switch_prints_the_help_and_takes_the_parse_error_path(string installer)
        {
            typeof(Parser).Assembly.GetType("CommandLine.Infrastructure.ReflectionHelper")
                .GetProperty("AssemblyFromWhichToPullInformation", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, Assembly.Load(installer));
            var help = new StringWriter();
            var parser = new Parser(settings =>
            {
                settings.HelpWriter = help;
                settings.IgnoreUnknownArguments = false;
                settings.CaseSensitive = false;
                settings.MutuallyExclusive = true;
            });

            var failed = false;
            Assert.False(parser.ParseArgumentsStrict(new[] { "--bogus" }, new CommandLineOptions(), () => failed = true));

            Assert.True(failed);
            Assert.Contains("--noupdatenotifier", help.ToString());
        }
    }
}
