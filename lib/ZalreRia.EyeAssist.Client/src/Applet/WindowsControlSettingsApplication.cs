namespace ZalreRia.EyeAssist.Client.Applet
{
    using Server;

    /// <summary>
    /// The Windows Control settings program.
    /// </summary>
    public class WindowsControlSettingsApplication : ApplicationLauncher
    {
        public WindowsControlSettingsApplication()
            : base(ExecutableApplication.WindowsControlSettingsApplication, null)
        {
        }

        /// <summary>
        /// Opens the settings at <paramref name="page"/>; with <paramref name="startWindowsControlOnExit"/>
        /// the settings start Windows Control when they close.
        /// </summary>
        public bool LaunchPage(string page, bool startWindowsControlOnExit)
        {
            return Start("--launch \"" + page + "\"" + (startWindowsControlOnExit ? " --startwindowscontrolonexit" : string.Empty));
        }
    }
}
