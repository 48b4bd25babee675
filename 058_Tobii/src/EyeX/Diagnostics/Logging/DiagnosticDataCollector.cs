/*
 * Builds a diagnostic zip package. CreatePackage makes a timestamped folder under the output
 * folder and runs each registered collector into its own category subfolder. It then zips that
 * folder, adds the text report to the zip as REPORT.TXT, deletes the folder and the report file,
 * and returns the zip path. AddCollector and the collection loop share one lock, so a collector
 * added during a run waits until the loop has finished.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace Tobii.EyeX.Diagnostics.Logging
{
    public class DiagnosticDataCollector
    {
        string FILENAME = "Tobii-DiagnosticPack";
        string LOGFILE = "TobiiDataCollectionReport";

        private readonly object _lock = new object();
        private readonly string _outputFolder;
        private readonly IList<IDataCollector> _dataCollectors;

        public DiagnosticDataCollector(string outputFolder, IList<IDataCollector> dataCollectors)
        {
            _outputFolder = outputFolder;
            _dataCollectors = dataCollectors;
        }

        public void AddCollector(IDataCollector collector)
        {
            lock (_lock)
            {
                _dataCollectors.Add(collector);
            }
        }

        /// <summary>
        /// A collector that throws is logged and skipped, so the remaining collectors still run.
        /// Any other failure is logged and rethrown. In that case nothing is added to the zip and
        /// nothing is deleted.
        /// </summary>
        public string CreatePackage()
        {
            // The timestamp has second resolution and is shared by the folder, zip and report
            // names so they match. Two calls within the same second reuse the same report name,
            // and opening it with CreateNew then throws.
            var outputDate = DateTime.Now.ToString("yyyy-MM-dd-HHmmss", CultureInfo.InvariantCulture);
            var outputHome = new DirectoryInfo(_outputFolder);
            if(!outputHome.Exists)
            {
                outputHome.Create();
            }
            var outputdir = string.Format(CultureInfo.InvariantCulture, "{0}-{1}",FILENAME,outputDate);
            var output = outputHome.CreateSubdirectory(outputdir);

           
            // The report is placed beside the data folder, not inside it, so it is not zipped with
            // the collected data. It is added afterwards under a fixed entry name.
            var reportFile = new FileInfo(Path.Combine(outputHome.FullName, string.Format(CultureInfo.InvariantCulture,"{0}-{1}.txt", LOGFILE, outputDate)));

            var zipFilePath = output.FullName + ".zip";
            using (var report = new StreamWriter(reportFile.Open(FileMode.CreateNew, FileAccess.Write)))
            {
                var reporter = new DataCollectorReporter(report);
                try
                {
                    reporter.LogHeader();

                    lock (_lock)
                    {
                        foreach (var collector in _dataCollectors)
                        {
                            try
                            {
                                // Several collectors share a category name, for example the Wmi
                                // collectors. The folder is created by the first of them and
                                // reused by the rest.
                                var dir = new DirectoryInfo(Path.Combine(output.FullName, collector.Category));
                                if (!dir.Exists)
                                {
                                    reporter.Log("Creating category " + collector.Category);
                                    dir.Create();
                                }
                                collector.Harvest(Path.Combine(output.FullName, collector.Category),reporter);
                            }
                            catch (Exception ce)
                            {
                                reporter.Log("Premature termination of data collector.");
                                reporter.Log(ce.Message);
                            }
                        }
                    }

                    reporter.Log("Package everything to send.");
                    // Passing false leaves out the base directory, so the category folders sit at
                    // the root of the archive.
                    ZipFile.CreateFromDirectory(output.FullName, zipFilePath, CompressionLevel.Optimal, false);
                    reporter.Log("Package created.");
                }
                catch (Exception e)
                {
                    reporter.Log(e.Message);
                    throw;
                }
                finally
                {
                    // The footer is written even if zipping failed; the failure then reaches
                    // the caller and the collected files are kept.
                    reporter.LogFooter();
                }
            }
            // This runs after the using block so that the report writer has been flushed and
            // closed before its file is read into the zip.
            using (var package = ZipFile.Open(zipFilePath,ZipArchiveMode.Update))
            {
                package.CreateEntryFromFile(reportFile.FullName,"REPORT.TXT");
            }
            // Cleanup happens only when packaging succeeded, and the zip remains as the result.
            output.Delete(true);
            reportFile.Delete(); 

            return zipFilePath;
        }
    }
}
