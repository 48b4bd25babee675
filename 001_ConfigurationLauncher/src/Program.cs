using System;
using System.Threading;

using EyeXFramework;
using Tobii.Interaction.Framework;


namespace ConfigurationLauncher
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("ConfigurationLauncher.exe invoked with the following parameters.\r\n");

            Console.WriteLine("Raw command-line: \n\t" + Environment.CommandLine);
            Console.WriteLine("\n\nArguments:\n");
            foreach (var arg in args)
            {
                Console.WriteLine("\t" + ProcessInput(arg));
            }
        }

        private static string ProcessInput(string argument)
        {
            // Each argument gets its own host, which is disposed only after configuration ends, so
            // arguments are handled one after another.
            using (var eyeXHost = new EyeXHost())
            {
                eyeXHost.Start();
                // If no connection comes within the wait, nothing is launched for this argument.
                if (!eyeXHost.WaitUntilConnected(TimeSpan.FromSeconds(5)))
                {
                    return argument;
                }

                // Wait until user profile has been received
                while (!eyeXHost.UserProfiles.IsValid)
                {
                    Thread.Sleep(100);
                }

                // First-time calibration matches "eyegaze:calibrate" by prefix, while the other
                // three forms must match exactly; any other argument launches nothing.
                if (argument.ToLower().Equals("eyetracker:calibrate") || argument.ToLower().StartsWith("eyegaze:calibrate"))
                {
                    if (eyeXHost.UserProfiles.Value.Length == 0)
                    {
                        Console.WriteLine("Calibrating");
                        // A user has not yet been created so we will launch with a calibration dialog.
                        eyeXHost.LaunchProfileCreation();
                    }
                    else
                    {
                        Console.WriteLine("Recalibrating");
                        // A user has already been created so we will launch with the recalibration dialog.
                        eyeXHost.LaunchRecalibration();
                    }
                }
                else if (argument.ToLower().Equals("eyetracker:configurescreen") || argument.ToLower().Equals("eyegaze:configurescreen"))
                {
                    eyeXHost.LaunchDisplaySetup();
                    Console.WriteLine("Setting up display");
                }

                // Wait until the extended profile settings dialog is closed before disconnecting
                do
                {
                    // Sleeping first gives the launched dialog time to move the device into
                    // Configuring before the status is checked.
                    Thread.Sleep(2000);
                } while (eyeXHost.EyeTrackingDeviceStatus.Value == EyeTrackingDeviceStatus.Configuring);
            }
            // The argument is returned unchanged so Main prints what was handled.
            return argument;
        }

    }
}
