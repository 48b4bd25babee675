namespace Tobii.GazeViewer.Common
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;

    /// <summary>
    /// Where a recording's files go, and small helpers the gaze viewer shares.
    /// </summary>
    public static class Utilities
    {
        public const string RecordingIdFormat = "yyyyMMdd_HHmmss";

        public const string DefaultVideoExtension = "avi";

        public const string DefaultVideoFilter = "AVI video (*.avi)|*.avi";

        public const string DefaultImageExtension = "jpg";

        public const string DefaultImageFilter = "JPEG image (*.jpg)|*.jpg";

        private static readonly string BaseDirectoryName = Path.Combine(Path.GetTempPath(), "Tobii", "GazeViewer");

        private static readonly Lazy<BitmapImage> LazyDefaultImage = new Lazy<BitmapImage>(CreateDefaultImage);

        /// <summary>
        /// The sound of the recordings; emptied when the program starts and ends.
        /// </summary>
        public static string BaseAudioFileDirectoryName
        {
            get { return Path.Combine(BaseDirectoryName, "Audio"); }
        }

        /// <summary>
        /// The screenshots of the recordings and of video exports; emptied when the program starts
        /// and ends.
        /// </summary>
        public static string BaseImagesDirectoryName
        {
            get { return Path.Combine(BaseDirectoryName, "Images"); }
        }

        /// <summary>
        /// The image shown where no screenshot can be loaded.
        /// </summary>
        public static BitmapImage DefaultImage
        {
            get { return LazyDefaultImage.Value; }
        }

        public static string GetAudioFilePath(string recordingId)
        {
            return Path.Combine(BaseAudioFileDirectoryName, recordingId + ".wav");
        }

        public static string GetScreenshotsDirectoryName(string recordingId)
        {
            return Path.Combine(BaseImagesDirectoryName, recordingId);
        }

        public static string GetExportedVideoScreenshotsDirectoryName(string recordingId)
        {
            return Path.Combine(BaseImagesDirectoryName, recordingId + "_export");
        }

        /// <summary>
        /// Deletes what the directory holds, leaving it empty; a path that is no directory is left
        /// alone.
        /// </summary>
        public static void EmptyDirectory(string path)
        {
            var directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                return;
            }

            foreach (var file in directory.GetFiles())
            {
                file.Delete();
            }

            foreach (var subdirectory in directory.GetDirectories())
            {
                subdirectory.Delete(true);
            }
        }

        public static long MegabytesToBytes(int megabytes)
        {
            return megabytes * 1024L * 1024L;
        }

        /// <summary>
        /// The size in the largest unit that keeps it at least 1, e.g. "250 MB".
        /// </summary>
        public static string GetBytesAsFormattedString(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            var unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return string.Format(CultureInfo.CurrentCulture, "{0:0.##} {1}", size, units[unit]);
        }

        public static string FormatInvariantCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static string FormatCurrentCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        public static string Format(this string format, IFormatProvider provider, params object[] args)
        {
            return string.Format(provider, format, args);
        }

        /// <summary>
        /// True when another process holds the file open.
        /// </summary>
        public static bool IsFileInUse(this FileInfo file)
        {
            if (!file.Exists)
            {
                return false;
            }

            try
            {
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static Size ToSize(this DiuSize size)
        {
            return new Size(size.Width, size.Height);
        }

        private static BitmapImage CreateDefaultImage()
        {
            const int Width = 16;
            const int Height = 9;
            var pixels = new byte[Width * Height];
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = 0x80;
            }

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(Width, Height, 96, 96, PixelFormats.Gray8, null, pixels, Width)));
            var image = new BitmapImage();
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            image.Freeze();
            return image;
        }
    }
}
