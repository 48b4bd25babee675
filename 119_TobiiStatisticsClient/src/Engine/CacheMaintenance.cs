/*
 * Keeps the app's local statistics cache bounded. Maintain runs the real work and turns any
 * exception into a warning, so a failed cleanup never reaches the caller. The work runs in four
 * steps: wipe sessions when recording is off, drop oversized or unreadable unlocked files, delete
 * the older half once the total passes the limit, then delete the journal when it is too large.
 */
using System;
using System.Linq;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils.Journal;

namespace Tobii.Statistics.Client.Engine
{
    public class CacheMaintenance
    {
        private readonly ConfigurationCore _configuration;
        private readonly SessionFileHelper _sessionFileHelper;
        private readonly JournalRecorder _journalRecorder;
        private readonly ILogger _logger;

        public CacheMaintenance(ConfigurationCore configuration, SessionFileHelper sessionFileHelper, ILogger logger, JournalRecorder journalRecorder)
        {
            _configuration = configuration;
            _sessionFileHelper = sessionFileHelper;
            _logger = logger;
            _journalRecorder = journalRecorder;
        }

        public void Maintain()
        {
            try
            {
                MaintainUnsafe();
            }
            catch (Exception ex)
            {
                _logger.Warning("Unable to perform statistics cache maintenance. " + ex.Message);
            }
        }

        private void MaintainUnsafe()
        {
            // With recording switched off, every stored session for this app is deleted; the
            // listing below then sees whatever remains.
            if (_configuration.RecordingLevel == Level.None)
                _sessionFileHelper.DeleteAllSessions();

            //cleanup files
            var files = _sessionFileHelper.ListSessionFilesForThisApp().ToList();

            var size = 0L;
            // Locked files are neither counted nor checked.
            foreach (var file in files.Where(file => !file.IsFileLocked))
            {
                size += file.Length;

                // Delete files that could not possible be uploaded within a good time
                if (file.Length > _configuration.TransmissionThresholdBytes*ConfigurationCore.CompressionEstimation)
                {
                    file.Delete();
                    continue;
                }

                // This is just an integrity check. If the file is unreadable it is deleted.
                var sessionFile = _sessionFileHelper.Read(file);
                if (sessionFile == null)
                    file.Delete();
                else
                    sessionFile.Dispose();
            }

            // Example with the default 64 MB limit: with 10 files listed, the 5 with the oldest
            // write times are deleted; with a single file, 1/2 = 0 and nothing is deleted.
            if (size > _configuration.LocalCacheSizeThresholdBytes)
            {
                _logger.Info("We hit our statistics cache limit. Cleaning our oldest data.");

                var orderedFiles = files.OrderBy(f => f.LastWriteTimeUtc).ToList();
                for (var i = 0; i < (orderedFiles.Count/2); i++)
                    orderedFiles[i].Delete();
            }

            if (_journalRecorder.Size > _configuration.JournalSizeBytes)
                _journalRecorder.Delete();
        }
    }
}
