using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tobii.EyeX.Client.Interop;
using Tobii.Interaction.Framework;
using Xunit;

namespace ConfigurationLauncher.Tests
{
    /// <summary>
    /// ConfigurationLauncher.exe's Main on the in-process engine of stubs/Tobii.EyeX.Client.Interop.
    /// </summary>
    public class ConfigurationLauncherTests
    {
        [Theory]
        [InlineData("eyetracker:calibrate", new string[0], ConfigurationTool.CreateNewProfile)]
        [InlineData("eyegaze:calibrate-first", new[] { "Anna" }, ConfigurationTool.Recalibrate)]
        [InlineData("EyeTracker:ConfigureScreen", new[] { "Anna" }, ConfigurationTool.SetupDisplay)]
        [InlineData("eyetracker:unknown", new string[0], null)]
        public void Each_argument_launches_the_tool_it_names(string argument, string[] profiles, ConfigurationTool? expected)
        {
            Engine.SetState(StatePaths.EyeTrackingProfiles, profiles);
            var launched = new List<ConfigurationTool>();
            System.Action<ConfigurationTool> record = tool => { lock (launched) launched.Add(tool); };
            Engine.ConfigurationToolLaunched += record;
            try
            {
                Assembly.Load("ConfigurationLauncher").EntryPoint.Invoke(null, new object[] { new[] { argument } });
            }
            finally
            {
                Engine.ConfigurationToolLaunched -= record;
            }

            Assert.Equal(expected, launched.Cast<ConfigurationTool?>().SingleOrDefault());
        }
    }
}
