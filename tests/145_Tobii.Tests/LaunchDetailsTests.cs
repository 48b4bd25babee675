using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Startup;
using Xunit;

namespace Tobii.GazeViewer.Tests
{
    public class LaunchDetailsTests
    {
        /// <summary>
        /// Here the Tec client beside the program is 065 (2.0.0.0, not newer than 2.6.1) and the EyeX engine runs
        /// (the client library's in-process engine), so automatic selection falls back to EyeX.
        /// </summary>
        [Theory]
        [InlineData(new[] { "-source", "mouse" }, SourceContext.Mouse)]
        [InlineData(new[] { "-SOURCE", "Tec" }, SourceContext.Tec)]
        [InlineData(new[] { "-source", "AUTOMATIC" }, SourceContext.EyeX)]
        [InlineData(new string[0], SourceContext.EyeX)]
        [InlineData(new[] { "-source", "keyboard" }, SourceContext.NoDevice)]
        public void TheSourceArgumentSelectsTheGazeSource(string[] args, SourceContext expected)
        {
            Assert.Equal(expected, LaunchDetails.Parse(args).SourceContext);
        }

        [Fact]
        public void TheLanguageFollowsItsOption()
        {
            var launchDetails = LaunchDetails.Parse(new[] { "-source", "MOUSE", "-lang", "sv-SE" });

            Assert.Equal(SourceContext.Mouse, launchDetails.SourceContext);
            Assert.Equal("sv-SE", launchDetails.Language);
            Assert.Null(LaunchDetails.Parse(new[] { "-source", "MOUSE" }).Language);
        }
    }
}
