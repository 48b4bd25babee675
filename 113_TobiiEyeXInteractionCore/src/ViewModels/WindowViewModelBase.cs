/*
 * Base for the overlay view models. It reaches its view as a NotCloseableOverlayWindow and
 * forwards fading, showing and positioning to it.
 */
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.Views;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    public class WindowViewModelBase : Caliburn.Micro.Screen
    {
        private NotCloseableOverlayWindow _window;

        protected NotCloseableOverlayWindow Window
        {
            // The view is fetched on first use and cached. While no view is attached the result
            // stays null and is fetched again on the next access, and a view of another type makes
            // the cast throw.
            get { return _window ?? (_window = (NotCloseableOverlayWindow)GetView()); }
        }

        public Task FadeHide()
        {
            return Window.FadeHide();
        }

        public Task FadeShow()
        {
            return Window.FadeShow();
        }

        public Task HideDirectly()
        {
            return Window.HideDirectly();
        }

        public void ShowDirectly()
        {
            Window.ShowDirectly();
        }

        public void SetPositionFromScreenCoordinate(Vector2 point)
        {
            Window.SetPositionFromScreenCoordinate(point);
        }

        public void CenterAtScreenCoordinate(Vector2 point)
        {
            Window.CenterAtScreenCoordinate(point);
        }
    }
}
