using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.EyeX.Diagnostics.Utilities;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    /// <summary>
    /// Asks the eye tracker for a dump of eye images and writes the diagnostics data it returns into a new temporary
    /// folder. Done gives that folder, or an empty string when nothing was received.
    /// </summary>
    public class ImageCollector
    {
        private const int NumberOfImages = 5;
        private const string ImageDataFileName = "EyeImages.dat";

        public event EventHandler<string> Done;

        public void Collect(EyeTrackerUrl eyeTrackerUrl)
        {
            var outputPath = string.Empty;
            try
            {
                var eyeTracker = EyeTrackerFactory.Create(eyeTrackerUrl.ToString(), new[] { new DiagnosticsLicenseKeyProvider().GetLicenseKey() });
                try
                {
                    var folder = Path.Combine(Path.GetTempPath(), string.Format(CultureInfo.InvariantCulture, "TobiiDiagnosticImages-{0:yyyy-MM-dd-HHmmss}", DateTime.Now));
                    var error = InternalInterop.tobii_diagnostics_dump_images(eyeTracker.Context, NumberOfImages, 0);
                    if (error == tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        error = InternalInterop.tobii_diagnostics_get_data(eyeTracker.Context, NumberOfImages, (data, size) =>
                        {
                            var bytes = new byte[(int)size];
                            Marshal.Copy(data, bytes, 0, bytes.Length);
                            Directory.CreateDirectory(folder);
                            File.WriteAllBytes(Path.Combine(folder, ImageDataFileName), bytes);
                        });
                    }

                    if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        this.LogWarning($"Eye images could not be collected: {error}");
                    }
                    else if (Directory.Exists(folder))
                    {
                        outputPath = folder;
                    }
                }
                finally
                {
                    eyeTracker.Dispose();
                }
            }
            catch (Exception e)
            {
                this.LogWarning($"Eye images could not be collected: {e.Message}");
            }

            Done?.Invoke(this, outputPath);
        }
    }
}
