/*
 * Keeps a bindable list of cameras, each paired with its name, together with the chosen entry, and
 * rebuilds both whenever the camera selection manager reports a new camera list. The constructor
 * subscribes to that update event and then runs the same handler once with the manager's current
 * cameras, so Items and SelectedItem are filled before any binding reads them. No code here
 * changes ShowCameraSelect.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Configuration.Common.Localization;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.MonitorMapping.CameraSelection;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;

namespace Tobii.Configuration.MonitorMapping.ViewModels
{
    public class CameraSelectViewModel : PropertyChangedBase
    {
        private KeyValuePair<string, ICamera> _selectedItem;
        private bool _showCameraSelect;

        public CameraSelectViewModel(ICameraSelectionManager cameraSelectionManager)
        {
            cameraSelectionManager.AvailableCamerasUpdated += AvailableCamerasUpdated;
            AvailableCamerasUpdated(this, cameraSelectionManager.Cameras);
        }

        public List<KeyValuePair<string, ICamera>> Items { get; private set; }

        public KeyValuePair<string, ICamera> SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // Two pairs count as equal only when the name strings match and the camera is the
                // same reference. Assigning an equal pair raises no change notification.
                if (_selectedItem.Key == value.Key && _selectedItem.Value == value.Value)
                {
                    return;
                }

                _selectedItem = value;
                NotifyPropertyChanged(() => SelectedItem);
            }
        }

        public bool ShowCameraSelect
        {
            get
            {
                return _showCameraSelect;
            }

            set
            {
                if (value == _showCameraSelect)
                {
                    return;
                }

                _showCameraSelect = value;
                NotifyPropertyChanged(() => ShowCameraSelect);
            }
        }

        private void AvailableCamerasUpdated(object sender, List<ICamera> cameras)
        {
            var items = cameras?.Select(c => new KeyValuePair<string, ICamera>(c.Name, c)).ToList() ?? new List<KeyValuePair<string, ICamera>>();

            // A null or empty camera list gets one placeholder entry with the localized no-cameras
            // message and a null camera. Items is therefore never empty, and the placeholder
            // becomes the selection.
            if (!items.Any())
            {
                items.Add(new KeyValuePair<string, ICamera>(LanguageResources.StandardMapping_MessageBody_NoCamerasAvailable, null));
            }

            Items = items;
            NotifyPropertyChanged(() => Items);

            // A camera that reports itself selected wins: cameras A and B with only B.IsSelected
            // gives ("B", B). Otherwise the current selection is kept if an equal pair is still
            // listed, or else the first item is chosen.
            if (items.Any(i => i.Value?.IsSelected ?? false))
            {
                SelectedItem = items.First(i => i.Value.IsSelected);
                return;
            }

            if (!items.Any(i => i.Key == SelectedItem.Key && i.Value == SelectedItem.Value))
            {
                SelectedItem = items.FirstOrDefault();
            }
        }
    }
}
