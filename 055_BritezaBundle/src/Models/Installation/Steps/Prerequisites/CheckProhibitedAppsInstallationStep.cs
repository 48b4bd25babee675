/*
 * A prerequisite step that fails the installation if one of four conflicting applications is
 * installed. It checks them in a fixed order: TGIS, WC2, GP, then TET Core. The first one found
 * sets the error code and stops any further checks. The step completes only when all four lookups
 * come back negative. If a lookup throws, the step fails with CheckProhibitedAppUnknown. The step
 * changes nothing on the machine, so Rollback only logs.
 */
using Briteza.Bundle.Models.Installation.Steps.EventArgs;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Utils;
using System;

namespace Briteza.Bundle.Models.Installation.Steps.Prerequisites
{
    public class CheckProhibitedAppsInstallationStep : InstallationStepBase
    {
        /// <summary>
        /// Defaults to the Preparing phase, so it runs before any changes are made unless the
        /// caller passes another phase.
        /// </summary>
        public CheckProhibitedAppsInstallationStep(ILogger logger, InstallationPhase phase = InstallationPhase.Preparing) : base(logger, phase)
        {
        }

        public override void Start()
        {
            Logger.Information("Starting.");

            try
            {
                Logger.Information("Checking if TGIS is installed.");
                // The detection itself is done by InstalledApplicationsUtils.
                if (InstalledApplicationsUtils.IsAnyInstalled(InstalledApplicationsUtils.Tgis))
                {
                    Logger.Information("TGIS is installed.");
                    RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.CheckProhibitedAppTgisInstalled));
                    return;
                }
                Logger.Information("TGIS is not installed.");

                Logger.Information("Checking if WC2 is installed.");
                if (InstalledApplicationsUtils.IsAnyInstalled(InstalledApplicationsUtils.WindowsControl2))
                {
                    Logger.Information("WC2 is installed.");
                    RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.CheckProhibitedAppWindowsControl2Installed));
                    return;
                }
                Logger.Information("WC2 is not installed.");

                Logger.Information("Checking if GP is installed.");
                if (InstalledApplicationsUtils.IsAnyInstalled(InstalledApplicationsUtils.GazePoint))
                {
                    Logger.Information("GP is installed.");
                    RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.CheckProhibitedAppGazePointInstalled));
                    return;
                }
                Logger.Information("GP is not installed.");

                Logger.Information("Checking if TET Core is installed.");
                if (InstalledApplicationsUtils.IsAnyInstalled(InstalledApplicationsUtils.TETCore))
                {
                    Logger.Information("TET Core is installed.");
                    RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.CheckProhibitedAppTetCoreInstalled));
                    return;
                }
                Logger.Information("TET Core is not installed.");

                Logger.Information("Done.");
                // This is reached only after all four checks find nothing.
                RaiseCompleted(new InstallationStepCompletedEventArgs(this));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to check for prohibited applications!", e);
                // No detail arguments are passed; the exception is attached instead.
                RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.CheckProhibitedAppUnknown, null, e));
            }
        }

        public override void Rollback()
        {
            Logger.Information("Rolling back.");
            Logger.Information("Nothing to roll back.");
            Logger.Information("Done.");
        }
    }
}
