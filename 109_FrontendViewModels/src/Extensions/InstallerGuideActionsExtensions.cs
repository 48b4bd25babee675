using Frontend.Domain;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Frontend.Extensions
{
    public static class InstallerGuideActionsExtensions
    {
        /// <summary>
        /// The Burn launch action for a guide action; DoNothing has none.
        /// </summary>
        public static LaunchAction ToLaunchAction(this InstallerGuideActions action)
        {
            switch (action)
            {
                case InstallerGuideActions.Install:
                    return LaunchAction.Install;
                case InstallerGuideActions.Uninstall:
                    return LaunchAction.Uninstall;
                case InstallerGuideActions.Update:
                    return LaunchAction.UpdateReplace;
                default:
                    return LaunchAction.Unknown;
            }
        }
    }
}
