/*
 * Contract listing connected eye tracker hardware ids and fetching the USB device tree.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers
{
    public interface IUsbHelper
    {
        List<string> ConnectedEyeTrackersHardwareIds();
        bool GetUsbDevicesTree();
    }
}
