/*
 * Creates one change detector per connected display, sized to that display's bounds, and all of
 * them share one screen-grabber factory that is disposed with this factory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.ScreenChangesDetection.ScreenGrabbers;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection
{
    internal class ScreenChangesDetectorFactory : DisposableBaseWithoutFinalizer, IScreenChangesDetectorFactory
    {
        private readonly IScreenGrabberFactory _screenGrabberFactory;

        public ScreenChangesDetectorFactory()
        {
            _screenGrabberFactory = new ScreenGrabberFactory();
        }

        public ISingleScreenChangesDetector Create(Rectangle screenRectangle)
        {
            return new SingleScreenChangesDetector(_screenGrabberFactory, screenRectangle);
        }

        public IEnumerable<ISingleScreenChangesDetector> CreateAll()
        {
            // Select is deferred, so the detectors are built only when the caller enumerates the
            // result, for example when Configure passes it to AddRange.
            return Screen.AllScreens.Select(screen => Create(new Rectangle(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height)));
        }

        protected override void DisposeManagedResources()
        {
            _screenGrabberFactory.Dispose();
            base.DisposeManagedResources();
        }
    }
}
