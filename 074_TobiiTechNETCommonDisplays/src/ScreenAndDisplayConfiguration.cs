/*
 * Indexes a fixed set of screens. The constructor records the primary screen's position, flattens
 * every screen's display devices into one array in screen order, and maps each device name to its
 * screen index so it can be looked up later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.Tech.NETCommon.Displays
{
    public class ScreenAndDisplayConfiguration : IScreenAndDisplayConfiguration
    {
        private readonly Dictionary<string, int> _dictionary;
        private readonly IDisplayDevice[] _displayDevices;

        public ScreenAndDisplayConfiguration() : this(Array.Empty<ScreenInformation>())
        {
        }

        public ScreenAndDisplayConfiguration(IEnumerable<ScreenInformation> screens) : this(screens.ToArray())
        {
        }

        public ScreenAndDisplayConfiguration(ScreenInformation[] screens)
        {
            Screens = screens;
            // FindIndex returns the first screen marked primary, or -1 when none is marked, which
            // includes an empty set.
            PrimaryScreenIndex = Array.FindIndex(screens, s => s.IsPrimaryScreen);
            _displayDevices = DisplayDevicesFromScreens(screens);

            _dictionary = new Dictionary<string, int>(Screens.Count);
            for (var index = 0; index < screens.Length; index++)
            {
                // Dictionary.Add throws on a repeated device name, so device names must be unique
                // across the screens.
                _dictionary.Add(screens[index].DeviceName, index);
            }
        }

        public bool HasScreens => Screens.Count > 0;

        public IReadOnlyList<ScreenInformation> Screens { get; }

        public int PrimaryScreenIndex { get; }

        public IEnumerable<IDisplayDevice> DisplayDevices => _displayDevices;

        public int FindScreenIndexFromDeviceName(string deviceName)
        {
            // Returns -1 for an unknown name, and a null name makes TryGetValue throw.
            return _dictionary.TryGetValue(deviceName, out var index) ? index : -1;
        }

        private static IDisplayDevice[] DisplayDevicesFromScreens(ScreenInformation[] screens)
        {
            var disp = new List<IDisplayDevice>();
            foreach (var screen in screens)
            {
                disp.AddRange(screen.DisplayDevices);
            }

            return disp.ToArray();
        }
    }
}
