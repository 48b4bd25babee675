/*
 * Hosts the new-profile dialog and cancels it when the Windows session is locked.
 */
using System.Windows;
using Microsoft.Win32;
using Tobii.Configuration.CreateNewProfile.ViewModels;

namespace Tobii.Configuration.CreateNewProfile.Views
{
    /// <summary>
    /// Interaction logic for NewProfileWindow.xaml
    /// </summary>
    public partial class CreateNewProfileWindow
    {
        public CreateNewProfileWindow()
        {
            InitializeComponent();
            // SessionSwitch is a static event, so the handler is removed on Closed to stop it
            // holding the window alive.
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            Closed += (sender, args) => SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                // Only a lock reacts here: the view model is canceled first and then the window
                // closes. Other switch reasons are ignored.
                case SessionSwitchReason.SessionLock:
                    (DataContext as NewProfileViewModel)?.Cancel();
                    Close();
                    break;
            }
       }
    }
}
