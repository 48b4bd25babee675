/*
 * Configures the HockeyApp client with the given identifier and labels QA machines in its contact
 * info. If reporting is allowed, it also enables logging, hooks unhandled exceptions and
 * unobserved task exceptions, and uploads stored crash reports in the background.
 */
using System;
using System.Threading.Tasks;
using Microsoft.HockeyApp;
using Tobii.EyeX.Common.Logging;

namespace Tobii.Service
{
    public static class HockeyApp
    {
        public static void Init(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
                return;

            var config = HockeyClient.Current.Configure(identifier);
            try
            {
                // Reading the variable can fail, and that failure is swallowed so setup continues;
                // a value "lab1" gives contact "QA - lab1", and an empty value gives just "QA".
                var qaMachine = Environment.GetEnvironmentVariable("QA_MACHINE", EnvironmentVariableTarget.User);
                if (qaMachine != null)
                    config.SetContactInfo("QA" + (string.Empty != qaMachine ? " - " + qaMachine : string.Empty), string.Empty);
            }
            catch (Exception)
            {
            }

            // Crash reporting stays off unless the registry opts in, since TransmitLogging
            // defaults to false.
            if (DomainHelper.IsTobiiComputer ||
                RegistryKeys.TransmitLogging == false)
            {
                return;
            }

            HockeyClient.Current.EnableLogging();
            HockeyClient.Current.AddDomainUnhandledExceptionHandler();
            HockeyClient.Current.AddUnobservedTaskExceptionHandler();

            // This runs without waiting, so Init returns before the upload finishes.
            Task.Run(() => HockeyClient.Current.SendCrashesAsync());
        }
    }
}
