/*
 * Starts the troubleshooting application. A version selector picks which of two applications to
 * launch, and a lite flag is added when the current tracking device type is Lite.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Foundation.Device;

namespace Tobii.EyeX.Interaction.Foundation.Applications
{
    public class TroubleshootStarter : ITroubleshootStarter
    {
        private readonly ITrackingDeviceTypeProvider _trackingDeviceTypeProvider;
        private readonly ITroubleshooterVersionSelector _troubleshooterVersionSelector;

        public TroubleshootStarter(ITrackingDeviceTypeProvider trackingDeviceTypeProvider, ITroubleshooterVersionSelector troubleshooterVersionSelector)
        {
            _trackingDeviceTypeProvider = trackingDeviceTypeProvider;
            _troubleshooterVersionSelector = troubleshooterVersionSelector;
        }

        /// <summary>
        /// Read again on every access, so a change in the selector takes effect on the next Start.
        /// </summary>
        public TobiiApplication TobiiApplication
        {
            get { return _troubleshooterVersionSelector.UseNewTroubleshooter ? TobiiApplication.NewTroubleshooter : TobiiApplication.TroubleShoot; }
        }

        public Task<bool> Start(bool waitForExit = false)
        {
            // Every other device type, HeadMountedDevice included, gets an empty argument.
            var returnToArgument = _trackingDeviceTypeProvider.DeviceType == TrackingDeviceType.Lite ? "--lite" : string.Empty;
            return TobiiApplicationUtils.TryStartTobiiApplication(TobiiApplication, returnToArgument, waitForExit, false);
        }
    }
}
