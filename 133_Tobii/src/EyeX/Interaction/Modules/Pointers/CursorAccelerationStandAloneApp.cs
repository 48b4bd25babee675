/*
 * Starts the pointers module as its own application. At startup it installs the core, foundation
 * and pointer registrations, runs PointersModule and enables the input engine. It also ties the
 * feature toggler to the eye tracker, running it while the device status is Tracking and halting
 * it on any other status. On exit it disables input and halts the toggler before the base shutdown
 * runs.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Bootstrapping;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.Bootstrapping;
using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Modules.Pointers
{
    public class CursorAccelerationStandAloneApp : ApplicationBootstrapper
    {
        private PointersModule _pointersModule;
        private IInputEngine _inputEngine;
        private IFeatureToggler _featureToggler;

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            Container.Install(new CoreInstaller());
            Container.Install(new NewFoundationInstaller(Host));
            Container.Install(new CursorAccelerationInstaller());

            _pointersModule = Container.Resolve<PointersModule>();
            _pointersModule.Run();

            // Resolved and kept in fields so that OnExit disables and halts these same instances.
            _inputEngine = Container.Resolve<IInputEngine>();
            _inputEngine.Enabled = true;

            _featureToggler = Container.Resolve<IFeatureToggler>();
            Container.Resolve<EyeTrackingDeviceStatusObserver>().WhenChanged(x =>
            {
                if (x.Value == EyeTrackingDeviceStatus.Tracking)
                {
                    _featureToggler.Run();
                }
                else
                {
                    _featureToggler.Halt();
                }
            });
        }

        protected override void OnExit(object sender, System.EventArgs eventArgs)
        {
            _inputEngine.Enabled = false;
            _featureToggler.Halt();
            base.OnExit(sender, eventArgs);
        }
    }
}
