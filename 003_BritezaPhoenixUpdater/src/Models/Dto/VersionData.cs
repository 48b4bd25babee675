/*
 * Plain data holder carrying a single version string property.
 */
namespace Briteza.Phoenix.Updater.Models.Dto
{
    internal class VersionData
    {
        public string Version { get; set; }
    }
}
