/*
 * Keeps this app's local statistics cache bounded. Maintain runs MaintainUnsafe and turns any
 * exception into a warning, so a failed pass stops where it is and never throws to the caller. One
 * pass deletes every session when recording is off, then removes oversized or unreadable files,
 * then deletes the oldest half when the cache is over its limit, and last drops the journal once
 * it passes its size limit.
 */
using System.Linq;
using Tobii.Statistics.Client.Utils.Journal;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Engine
{
    public class CacheMaintenance
    {
        private readonly ConfigurationCore _configuration;
        private readonly SessionFileHelper _sessionFileHelper;
        private readonly JournalRecorder _journalRecorder;
        private readonly ILogger _logger;

        public CacheMaintenance(ConfigurationCore configuration, SessionFileHelper sessionFileHelper,
            ILogger logger, JournalRecorder journalRecorder)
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
            catch (System.Exception e)
            {
                _logger.Warning("Unable to perform statistics cache maintenance. " + e.Message);
            }
        }

        private void MaintainUnsafe()
        {
            if (_configuration.RecordingLevel == Level.None)
            {
                _sessionFileHelper.DeleteAllSessions();
            }
            // The list is taken after any delete-all. Locked files are left out of the checks and
            // the total but stay in this list, so they are still among the files ordered for the
            // oldest-half deletion.
            var files = _sessionFileHelper.ListSessionFilesForThisApp().ToList();
            var total = 0L;
            foreach (var f in files.Where(file => file.IsFileLocked == false))
            {
                total += f.Length;
                // With the default 2 MiB transmission threshold, an unlocked file over 8,388,608
                // bytes is deleted; its length has already been added to total.
                if (f.Length > _configuration.TransmissionThresholdBytes*4f)
                {
                    //=== Something went wrong. Delete the file ===
                    f.Delete();
                }
                else
                {
                    // Read returns null instead of throwing for a file it cannot open; a readable
                    // session serves only as a check and is disposed at once.
                    var session = _sessionFileHelper.Read(f);
                    if (session == null)
                    {
                        f.Delete();
                    }
                    else
                    {
                        session.Dispose();
                    }
                }
            }

            if (total > _configuration.LocalCacheSizeThresholdBytes)
            {
                _logger.Info("We hit our statistics cache limit. Cleaning our oldest data.");
                var ordered = files.OrderBy(f => f.LastWriteTimeUtc).ToList();
                // Integer halving: with 5 files the 2 oldest by last write time are deleted, and
                // with 1 file none are.
                for (var x = 0; x < ordered.Count/2; x++)
                    ordered[x].Delete();
            }

            if (_journalRecorder.Size > _configuration.JournalSizeBytes)
            {
                _journalRecorder.Delete();
            }
        }
    }
}
