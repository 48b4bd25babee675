using System.ComponentModel.Composition;
using Tobii.EyeX.Common.Ioc;

[assembly: ContainsExports]

namespace Tobii.EyeX.TestPlugin
{
    public interface IGreeter
    {
        string Greet();
    }

    [Export(typeof(IGreeter))]
    public class PluginGreeter : IGreeter
    {
        public string Greet() => "plugin";
    }
}
