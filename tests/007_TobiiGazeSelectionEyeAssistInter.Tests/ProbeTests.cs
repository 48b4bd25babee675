using System;
using Xunit;
using Xunit.Abstractions;
using Tobii.GazeSelection.EyeAssistInteraction;
using Tobii.GazeSelection.Common.Settings;

namespace Tobii.GazeSelection.EyeAssistInteraction.Tests
{
    public class ProbeTests
    {
        private readonly ITestOutputHelper _out;
        public ProbeTests(ITestOutputHelper o) { _out = o; }

        private static object Make() { return new GazeSelectionLicensingStrategy(new ZalreRia.EyeAssist.Common.Licensing.LicensingManager(new ZalreRia.EyeAssist.Client.Server.ServerManager(null, "x", new ZalreRia.EyeAssist.Client.Settings.SettingsCallback())), null); }
        [Fact]
        public void Probe()
        {
            try { var s = Make(); _out.WriteLine("strategy ok"); } catch (Exception e) { _out.WriteLine("strategy: " + e.GetType() + e.Message); }
        }
    }
}
