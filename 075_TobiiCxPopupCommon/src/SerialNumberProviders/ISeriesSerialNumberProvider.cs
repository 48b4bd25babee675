using System;
using System.Management;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.Utilities;

namespace Tobii.Cx.Popup.Common.SerialNumberProviders
{
    /// <summary>
    /// The serial number provider for the I-Series product system: the device's own serial number
    /// (the computer's BIOS serial, e.g. "TDG13-00042"), or the dummy serial number set under the
    /// update notifier's machine key when UseDummySerialNumber is true.
    /// </summary>
    public class ISeriesSerialNumberProvider : ISerialNumberProvider
    {
        private readonly UpdateNotifierSettings _settings =
            new UpdateNotifierSettings(new ISeriesNameProvider().RegistrySubKeyUpdateNotifier);

        /// <inheritdoc />
        public string SerialNumber
        {
            get
            {
                if (_settings.UseDummySerialNumber)
                {
                    return _settings.DummySerialNumber;
                }

                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                    {
                        foreach (var bios in searcher.Get())
                        {
                            var serialNumber = (bios["SerialNumber"] as string)?.Trim();
                            if (!string.IsNullOrEmpty(serialNumber))
                            {
                                return serialNumber;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("Could not read the device serial number.", e);
                }

                return EyeTrackerSerialNumberFallback;
            }
        }

        /// <inheritdoc />
        public string EyeTrackerSerialNumberFallback { private get; set; }
    }
}
