using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Tobii.Service
{
    // Run it this way: installutil YourService.exe
    // To remove:       installutil -u YourService.exe

    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// The installer runs the service as LocalSystem under the name "Tobii Service".
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs after the service is installed; the body is empty, so install completes with no
        /// extra step.
        /// </summary>
        private void TobiiServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
        }
    }
}
