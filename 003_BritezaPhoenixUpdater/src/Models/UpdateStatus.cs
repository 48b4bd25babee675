/*
 * Tracks whether a package update or an installer update is available. The combined flag is
 * derived from both, and Reset clears them.
 */
namespace Briteza.Phoenix.Updater.Models
{
    public class UpdateStatus
    {
        public bool IsUpdateAvailable => IsUpdatePackageAvailable || IsUpdateInstallerAvailable;
        public bool IsUpdatePackageAvailable { get; set; } = false;

        public bool IsUpdateInstallerAvailable { get; set; } = false;

        public void Reset()
        {
            IsUpdatePackageAvailable = false;
            IsUpdateInstallerAvailable = false;
        }
    }
}
