using System;
using System.IO;
using System.Globalization;

namespace Tobii.EyeX.Diagnostics.Logging
{
    /// <summary>
    /// This class is used to collect eye tracker images by moving them into the output folder.
    /// </summary>
    public sealed class EyeTrackerImageDataCollector : IDataCollector, IDisposable
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards.
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Replaced on every Harvest call. A null logger from the one-argument overload silences
        /// all messages for that run.
        /// </summary>
        private DataCollectorReporter _logger;

        private readonly string _inputFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="EyeTrackerImageDataCollector"/> class.
        /// </summary>
        /// <param name="category">Category for new data collector</param>
        /// <param name="inputFolder">Folder containing eye tracker images</param>
        public EyeTrackerImageDataCollector(string category, string inputFolder)
        {
            Category = category;
            _inputFolder = inputFolder;
        }

        /// <summary>
        /// Move eye tracker images to a destination folder. The Operation will not log anything when executed. 
        /// </summary>
        /// <param name="outputFolder">The path to the destination folder where data should be stored</param>
        public void Harvest(string outputFolder)
        {
            this.Harvest(outputFolder, null);
        }

        /// <summary>
        /// Move eye tracker images to a destination folder. The Operation will log actions and results.
        /// </summary>
        /// <param name="outputFolder">The path to the destination folder where data should be stored</param>
        /// <param name="logger">A class for logging messages</param>
        public void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            _logger = logger;

            // Numbering starts at 1 for both the log messages and the fallback name. For example,
            // the third file would be named "dump3.dmp" if it had no file name.
            int imageCounter = 1;

            Log("Start packaging images");

            // Only the top level of the input folder is read, so images in subfolders are left in
            // place. Directory.GetFiles throws if the folder does not exist.
            foreach (var image in Directory.GetFiles(_inputFolder))
            {
                var filename = Path.GetFileName(image) ?? String.Format(CultureInfo.InvariantCulture, "dump{0}.dmp", imageCounter);

                Log(String.Format(CultureInfo.InvariantCulture, "Saving file {0}: {1}", imageCounter, filename));

                // Images are moved, not copied, so each one that succeeds is gone from the input
                // folder. File.Move throws if the destination name already exists, and that ends
                // the loop for the remaining images.
                File.Move(image, Path.Combine(outputFolder, filename));

                Log(String.Format(CultureInfo.InvariantCulture, "Done saving image {0}.", imageCounter));

                imageCounter++;
            }

            Log("Finished packaging images");
        }

        /// <summary>
        /// Method used to implement the Dispose-Function of the IDisposable Interface
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Convenience method to, only if there was a logger provided, send a message to the logger
        /// </summary>
        /// <param name="text"></param>
        private void Log(string text)
        {
            if (_logger != null)
            {
                _logger.Log(text);
            }
        }

    }
}
