using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Tobii.Service
{
    partial class ProjectInstaller
    {
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TobiiServiceProcessInstaller = new ServiceProcessInstaller();
            this.TobiiServiceInstaller = new ServiceInstaller();

            // ServiceProcessInstaller
            //
            // NOTE: LocalSystem will not touch user settings on install - other accounts might change John Do's profile though, which is highly undesirable.
            this.TobiiServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.TobiiServiceProcessInstaller.Password = null;
            this.TobiiServiceProcessInstaller.Username = null;

            // ServiceInstaller
            //
            this.TobiiServiceInstaller.Description = "Service for Tobii applications";
            this.TobiiServiceInstaller.DisplayName = "Tobii Service";
            this.TobiiServiceInstaller.ServiceName = "Tobii Service";
            this.TobiiServiceInstaller.AfterInstall += this.TobiiServiceInstaller_AfterInstall;

            // ProjectInstaller
            //
            this.Installers.AddRange(new Installer[] {
            this.TobiiServiceProcessInstaller,
            this.TobiiServiceInstaller});
        }

        #endregion

        private ServiceProcessInstaller TobiiServiceProcessInstaller;
        private ServiceInstaller TobiiServiceInstaller;
    }
}
