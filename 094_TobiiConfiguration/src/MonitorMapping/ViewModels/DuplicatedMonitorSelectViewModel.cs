/*
 * Lists the monitors of the display device that holds a given monitor instance id, so a user can
 * pick among monitors sharing a duplicated display. LoadDisplayDevice is the only method that
 * fills Items, the visibility flag and the selection.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.Utils;

using IDisplayDevice = Tobii.Configuration.Common.DisplayUtils.IDisplayDevice;

namespace Tobii.Configuration.MonitorMapping.ViewModels
{
    public class DuplicatedMonitorSelectViewModel : PropertyChangedBase
    {
        private readonly IVirtualScreen _virtualScreen;
        private KeyValuePair<string, IScreen> _selectedItem;

        public List<KeyValuePair<string, IScreen>> Items { get; private set; } = new List<KeyValuePair<string, IScreen>>();

        public DuplicatedMonitorSelectViewModel(IVirtualScreen virtualScreen)
        {
            _virtualScreen = virtualScreen;
        }

        public bool ShowDuplicatedMonitorSelect { get; private set; }

        public KeyValuePair<string, IScreen> SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                if (_selectedItem.Key == value.Key && _selectedItem.Value == value.Value)
                {
                    return;
                }

                _selectedItem = value;
                NotifyPropertyChanged(() => SelectedItem);
            }
        }

        public void LoadDisplayDevice(string monitorInstanceId)
        {
            var displayDevice = _virtualScreen.FindDisplayDevice(monitorInstanceId);

            // An unknown id, or a device without monitors, clears the list, hides the selector and
            // resets the selection to the default pair, whose key and value are null.
            if (displayDevice?.DisplayMonitors == null || !displayDevice.DisplayMonitors.Any())
            {
                Items = new List<KeyValuePair<string, IScreen>>();
                ShowDuplicatedMonitorSelect = false;
                SelectedItem = default(KeyValuePair<string, IScreen>);
            }
            else
            {
                var items = displayDevice.DisplayMonitors.Select(m => new KeyValuePair<string, IScreen>(m.MonitorInstanceId, m)).ToList();
                Items = items;
                // The selector is shown only for a duplicated device. The entry keyed by the given
                // id is selected, or the default pair if no entry matches.
                ShowDuplicatedMonitorSelect = items.Any() && displayDevice.IsDuplicated;
                SelectedItem = items.FirstOrDefault(i => i.Key == monitorInstanceId);
            }

            // Items and ShowDuplicatedMonitorSelect have private setters that raise no
            // notification of their own, so this single call with a null name is the only signal
            // bindings get for them.
            NotifyPropertyChanged(null);
        }
    }
}
