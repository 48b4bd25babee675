namespace Briteza.Phoenix.Updater.Models
{
    internal class VersionData
    {
        public string Version { get; set; }
    }
}
