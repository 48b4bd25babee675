/*
 * Sets up the licensing checks for the Windows Control feature on top of
 * EyeAssistLicensingStrategy. The constructor passes the title and icon to the base. It then
 * registers three pass conditions in order: a license check for the WindowsControl product, a
 * trial condition, and one composite. The composite groups a computer system check, an eye tracker
 * device check and an OEM deployment check.
 */
namespace Tobii.GazeSelection.EyeAssistInteraction
{
    using System;
    using System.Windows;
    using ZalreRia.EyeAssist.Client.Server;
    using ZalreRia.EyeAssist.Common.Licensing;
    using ZalreRia.SharedComponents.Computer;
    using ZalreRia.SharedComponents.EyeTrackerDevices;
    using ZalreRia.SharedComponents.Extensions;
    using ZalreRia.SharedComponents.Licensing;
    using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;

    public class GazeSelectionLicensingStrategy : EyeAssistLicensingStrategy
    {
        private const string LicensingTitle = "Windows Control";

        private static Uri WindowsControlIcon
        {
            get
            {
                // Outside a WPF application no icon URI is built, and null goes to the base
                // constructor.
                if (Application.Current != null)
                {
                    return new Uri("pack://application:,,,/Tobii.GazeSelection.Common;component/WindowsControl.ico", UriKind.RelativeOrAbsolute);
                }
                return null;
            }
        }

        public GazeSelectionLicensingStrategy(ILicensingManager licensingManager, IServerManager serverManager)
            : base(LicensingTitle, WindowsControlIcon, licensingManager)
        {
            // Kept in a public property so callers can reach this specific license check after
            // construction.
            WindowsControlLicensePassCondition = new LicensePassCondition(licensingManager, QlmLicenseProduct.WindowsControl);
            AddPassCondition(WindowsControlLicensePassCondition);

            AddPassCondition(new WindowsControlTrialPassCondition());

            var validComputerSystems = new[]
            { ComputerSystem.TableBook105C, };

            var computerSystemPassCondition = new ComputerSystemPassCondition(validComputerSystems);

            var eyeTrackerPassCondition = new EyeTrackerDevicePassCondition(new LicensingInformationProvider(serverManager), new IEyeTrackerIdentifier[]
            { EyeTrackerDeviceHelper.EyeMobilePlus, });

            var oemDeploymentPassCondition = new OemDeploymentPassCondition();

            // The computer system, eye tracker and OEM deployment checks are added as one
            // composite condition rather than three separate ones.
            var combinedCompositeCondition = new CompositePassCondition(new ILicensePassCondition[] { computerSystemPassCondition, eyeTrackerPassCondition, oemDeploymentPassCondition });
            AddPassCondition(combinedCompositeCondition);
        }

        public LicensePassCondition WindowsControlLicensePassCondition { get; private set; }
    }
}
