namespace ZalreRia.SharedComponents.DisplayAreaHandling
{
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// An <see cref="IScreen"/> over a Windows Forms screen.
    /// </summary>
    public class ScreenWrapper : IScreen
    {
        private readonly Screen _screen;

        public ScreenWrapper(Screen screen)
        {
            _screen = screen;
        }

        public string DeviceName
        {
            get { return _screen.DeviceName; }
        }

        public Rectangle Bounds
        {
            get { return _screen.Bounds; }
        }

        /// <summary>
        /// The screen named <paramref name="deviceName"/>, or the primary screen when none is.
        /// </summary>
        internal static Screen FindScreen(string deviceName)
        {
            return Screen.AllScreens.FirstOrDefault(screen => screen.DeviceName == deviceName) ?? Screen.PrimaryScreen;
        }
    }
}
