using System;
using Tobii.GazeSelection.Common.DisplayAreaHandling;
using Tobii.GazeSelection.Common.Settings;

namespace Tobii.GazeSelection.Startup.Controller
{
    /// <summary>
    /// Keeps the controller window's place (device independent units) in the settings. Loading
    /// puts the window where it was saved, or in the middle of the display area the first time,
    /// always wholly inside the display area.
    /// </summary>
    public class ControllerWindowPositioner
    {
        private readonly IDisplayAreaProvider _displayAreaProvider;
        private readonly ISettingsStore _settingsStore;

        public ControllerWindowPositioner(IDisplayAreaProvider displayAreaProvider, ISettingsStore settingsStore)
        {
            _displayAreaProvider = displayAreaProvider;
            _settingsStore = settingsStore;
            DpiScale = 1;
        }

        /// <summary>
        /// Raised when loading moves the window.
        /// </summary>
        public event EventHandler PositionChanged;

        public double Left { get; set; }

        public double Top { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Desktop pixels a device independent unit.
        /// </summary>
        public double DpiScale { get; set; }

        public void Load()
        {
            var area = _displayAreaProvider.PixelBounds;
            var areaLeft = area.Left / DpiScale;
            var areaTop = area.Top / DpiScale;
            var areaWidth = area.Width / DpiScale;
            var areaHeight = area.Height / DpiScale;

            var left = _settingsStore.GetValueOrDefault(GazeSelectionSettings.ControllerWindowLeft);
            var top = _settingsStore.GetValueOrDefault(GazeSelectionSettings.ControllerWindowTop);
            if (double.IsNaN(left) || double.IsNaN(top))
            {
                left = areaLeft + (areaWidth - Width) / 2;
                top = areaTop + (areaHeight - Height) / 2;
            }

            Left = Math.Max(areaLeft, Math.Min(left, areaLeft + areaWidth - Width));
            Top = Math.Max(areaTop, Math.Min(top, areaTop + areaHeight - Height));
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Save()
        {
            _settingsStore.StoreValue(GazeSelectionSettings.ControllerWindowLeft, Left);
            _settingsStore.StoreValue(GazeSelectionSettings.ControllerWindowTop, Top);
        }
    }
}
