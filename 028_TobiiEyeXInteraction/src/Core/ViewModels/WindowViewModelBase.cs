/*
 * Base for overlay view models. The view attached through Caliburn.Micro is cast to
 * NotCloseableOverlayWindow on first use and cached, and each show, hide and positioning call
 * forwards to it.
 */
namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Foundation.Extensions;
    using Tobii.EyeX.Interaction.Core.Views;
    using Tech.NETCommon.Mathematics;

    public class WindowViewModelBase : Screen
    {
        private NotCloseableOverlayWindow _window;

        protected NotCloseableOverlayWindow Window
        {
            // While no view is attached the field stays null, so the lookup repeats on the next
            // access.
            get { return _window ?? (_window = (NotCloseableOverlayWindow)GetView()); }
        }

        public Task FadeHide() => Window.FadeHide();

        public Task FadeShow() => Window.FadeShow();

        public Task HideDirectly() => Window.HideDirectly();

        public void ShowDirectly() => Window.ShowDirectly();

        public void SetPositionFromScreenCoordinate(Vector2 point) => Window.SetPositionFromScreenCoordinate(point);

        public void CenterAtScreenCoordinate(Vector2 point) => Window.CenterAtScreenCoordinate(point);
    }
}
