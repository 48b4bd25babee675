/*
 * A composition-exported part that, once its imports are injected, resolves the eye-tracking
 * screen manager from the container and enables a notifier wrapped around the injected one.
 * Disposing it disposes the injected notifier.
 */
namespace Tobii.EyeX.Engine
{
    using System.ComponentModel.Composition;
    using Tobii.EyeX.Common;
    using Tobii.EyeX.Common.Ioc;
    using Tobii.EyeX.Common.Text;
    using Tobii.EyeX.Foundation;
    using Tobii.EyeX.Server.InterProcess;
    using Tobii.EyeX.Server.Presentation;

    [Export]
    internal class EngineUIManager : DisposableBase, IPartImportsSatisfiedNotification
    {
        [Import]
        private INotifier _notifier;

        [Import]
        private EyeXInteractionManager _eyeXInteractionManager;

        protected override void DisposeManagedResources()
        {
            // Composition sets this field, so it stays null if disposal happens before imports are
            // supplied.
            if (_notifier != null)
            {
                _notifier.Dispose();
            }
        }

        public void OnImportsSatisfied()
        {
            // The returned instance is discarded; only the resolve itself matters here.
            Composition.Container.Resolve<EyeTrackingScreenManager>();

            var context = new WilliamsContext();
            var fileLauncher = new WebFileDownloader();

            new WilliamsNotifier(_notifier, context, fileLauncher).Enable();
        }
    }
}
