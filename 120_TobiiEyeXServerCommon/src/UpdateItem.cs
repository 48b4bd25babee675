/*
 * Plain data holder for one item's name, old and new version strings, and description.
 */
namespace Tobii.EyeX.Server.Common
{
    public class UpdateItem
    {
        public string Name { get; set; }
        public string OldVersion { get; set; }
        public string NewVersion { get; set; }
        public string Description { get; set; }
    }
}
