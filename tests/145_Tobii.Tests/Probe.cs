using System;
using Tobii.GazeViewer.Startup;
using Xunit;
using Xunit.Abstractions;

public class Probe
{
    private readonly ITestOutputHelper _out;
    public Probe(ITestOutputHelper o) { _out = o; }

    [Fact]
    public void Construct()
    {
        try { _out.WriteLine("tec " + Tobii.GazeViewer.TecSuiteInteraction.TecSourceContext.IsTecClientAvailable + " " + Tobii.GazeViewer.TecSuiteInteraction.TecSourceContext.LoadedTecClientVersion); } catch (Exception e) { _out.WriteLine(e.ToString()); }
        try { _out.WriteLine("eyex " + EyeXFramework.EyeXSourceContext.IsEyeXAvailable); } catch (Exception e) { _out.WriteLine(e.ToString()); }
        try { _out.WriteLine("parse " + LaunchDetails.Parse(new string[0]).SourceContext); } catch (Exception e) { _out.WriteLine(e.ToString()); }
    }
}
