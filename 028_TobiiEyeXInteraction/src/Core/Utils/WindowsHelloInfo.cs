/*
 * Classifies the current user's face sign-in setup from the 64-bit local machine registry view.
 * The checks run in order and stop at the first miss: machine-wide face authentication providers,
 * then the user's biometric account entry keyed by SID, then the user's face logon settings, which
 * decide between Setup and SetupWithDismiss. Security, I/O and argument errors map to
 * NotSupported, and other exceptions propagate to the caller.
 */
namespace Tobii.EyeX.Interaction.Core.Utils
{
    using System;
    using System.IO;
    using System.Security;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using System.Security.Principal;

    public class WindowsHelloInfo
    {
        public static WindowsHelloState CheckWindowsHelloState()
        {
            try
            {
                // Registry64 is opened explicitly so that a 32-bit process reads the same keys as
                // a 64-bit one instead of the redirected view.
                using (var masterKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var analogProviders = masterKey.OpenSubKey(@"Software\Microsoft\Analog\Providers"))
                {
                    if (analogProviders == null)
                    {
                        return WindowsHelloState.NotSupported;
                    }

                    // A missing value becomes 0 through Convert.ToInt32(null), so an absent hint
                    // counts as unsupported.
                    bool isFaceAuthenticationSupported = Convert.ToInt32(analogProviders.GetValue(@"FaceAuthenticationSourcesHint")) != 0;
                    if ( !isFaceAuthenticationSupported )
                    {
                        return WindowsHelloState.NotSupported;
                    }

                    using (WindowsIdentity account = WindowsIdentity.GetCurrent())
                    {
                        if (account == null)
                        {
                            return WindowsHelloState.NotSupported;
                        }

                        var windowsSid = account.User;
                        using (var winBioAccount = masterKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WinBio\AccountInfo\" + windowsSid))
                        {
                            if (winBioAccount == null)
                            {
                                return WindowsHelloState.NotSupported;
                            }
                        }

                        using (var faceLogon = masterKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\FaceLogon\" + windowsSid))
                        {
                            if (faceLogon == null)
                            {
                                // A registered biometric account without face logon settings is
                                // treated as set up with auto-dismiss, the same as AutoDismissOn =
                                // 1.
                                return WindowsHelloState.SetupWithDismiss;
                            }

                            // Only a value of exactly 1 enables dismiss; 0, 2 or a missing value
                            // give Setup.
                            bool autoDismissEnabled = Convert.ToInt32(faceLogon.GetValue(@"AutoDismissOn")) == 1;
                            return autoDismissEnabled ? WindowsHelloState.SetupWithDismiss : WindowsHelloState.Setup;
                        }
                    }
                }
            }
            catch (SecurityException)
            {
                return WindowsHelloState.NotSupported;
            }
            catch (IOException)
            {
                return WindowsHelloState.NotSupported;
            }
            catch (ArgumentException)
            {
                return WindowsHelloState.NotSupported;
            }
        }
    }
}
