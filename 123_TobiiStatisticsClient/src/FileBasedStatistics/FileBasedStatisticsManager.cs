using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Utils.Timing;

namespace Tobii.Statistics.Client.FileBasedStatistics
{
    public class FileBasedStatisticsManager : IStatisticsManager
    {
        private readonly Timestamper _timestamper;
        private readonly Configuration _configuration;
        private readonly long _startTime;
        private readonly long _utcStartTime;

        /// <summary>
        /// Cleans up on start: wipes everything if recording is off, otherwise trims an oversized
        /// cache.
        /// </summary>
        public FileBasedStatisticsManager(Configuration configuration)
        {
           _timestamper = new Timestamper();
            _configuration = configuration;
            _startTime = Timestamp();
            // Wall-clock milliseconds since year one, written into each session header.
            _utcStartTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            CacheMaintainance();
        }

        public Configuration Configuration { get { return _configuration; } }

        public Level CurrentRecordingLevel
        {
            get { return _configuration.RecordLevel; }
        }

        protected internal void CacheMaintainance()
        {
            if (_configuration.RecordLevel == Level.None)
                ClearCache();
            CompactCache();
        }

        /// <summary>
        /// Gets the unique userID batch of statistics belongs to. Returns a new id if it is unable to restore or store a valid one.
        /// 
        /// UserID is stored in the file user.id in the statistics folder.
        /// </summary>
        /// <returns>userID</returns>
        public string UserID()
        {
            // Null when the folder cannot be created; the id then carries an error marker.
            var folder = StatisticsPath();
            if (String.IsNullOrEmpty(folder))
                return Guid.NewGuid().ToString().Replace("-", "") + "-ERR.2";

            var file = Path.Combine(folder, "user.id");
            {
                try
                {
                    using (var sr = new StreamReader(file))
                    {
                        var storedID = sr.ReadLine();
                        if (storedID != null)
                            return storedID.Replace("-",""); // Previously stored valid-ish userID found, returning it.
                    }
                }
                catch (Exception)
                {
                    _configuration.Logger.Debug("Unable to read user.id file.");
                }
            }
       
            // If we failed to read a userID we will generate a new one and try to save it.
            var userid = Guid.NewGuid().ToString().Replace("-","");
            try
            {
                // Appending to an unreadable file keeps the first line as the id read next time.
                using (var text = File.AppendText(file))
                {
                    text.WriteLine(userid);
                }
            }
            catch (Exception)
            {
                // We weren't able to store the userID. Nothing to worry about, but we'll
                // note this in the userID for debugging purposes
                userid += "-ERR.1";
            }

            return userid;
        }

        /// <summary>
        /// Returns the size of all statistics currently stored. 
        /// </summary>
        public long StoredSize()
        {
            // Files still open by a writer fail the exclusive-open check and are not counted.
            return ListStoredSessions(/*all*/false).Sum(session => session.Length);
        }

        /// <summary>
        /// Returns true if statistics currently stored goes above the maximum statistics size as
        /// defined by <seealso cref="Configuration.MaxStatisticsSize"/>.
        /// </summary>
        /// <returns></returns>
        public bool CacheFull()
        {
            //  > to maintain > semantics in cache compacting
            return StoredSize() > _configuration.MaxStatisticsSize;
        }

        /// <summary>
        /// Completely clears the cache of stored statistics - even those not uploaded.
        /// </summary>
        public void ClearCache()
        {
            // Passing true skips locked files, so an active session is never deleted.
            foreach (var session in ListStoredSessions(/*all*/true))
            {
                var fileSize = session.Length;
                try
                {
                    session.Delete();
                }
                catch (Exception)
                {
                    _configuration.Logger.Debug("Unable to delete stored session " + session);
                }
            }
        }

        /// <summary>
        /// Compacts the cache until it holds less than <see cref="Configuration.MaxStatisticsSize"/> of
        /// not-yet-uploaded statistics. E.g. deletes old statistics.
        /// </summary>
        public void CompactCache()
        {
            if (!CacheFull())
                return;

            // Delete half of the MaxStatisticsSize
            var targetSize = _configuration.MaxStatisticsSize/2;

            var sessions = ListStoredSessions(/*all*/true).OrderBy(f => f.LastWriteTime).ToList();
            long deletedSize = 0;
            foreach (var session in sessions)
            {
                var fileSize = session.Length;
                try
                {
                    session.Delete();
                    deletedSize += fileSize;
                    if (deletedSize > targetSize)
                        break;
                }
                catch (Exception)
                {
                    _configuration.Logger.Debug("Unable to compact stored session " + session);
                }
            }
        }

        /// <summary>
        /// Launches the upload client to upload all stored statistics files.
        /// </summary>
        public void LaunchUploader()
        {
            var config = _configuration;
            // Backslashes are doubled so the quoted path survives command line parsing.
            var arguments = new[]
            {
                "\"" + config.SavePath.Replace("\\", "\\\\") + "\"",
                "\""+config.UploadURL+"\"",
                config.UploadThreshold + "",
            };
            var uploadProcess = new Process
            {
                StartInfo =
                {
                    FileName = config.UploadSlaveExecutable,
                    Arguments = string.Join(" ", arguments),
                    WorkingDirectory = Environment.CurrentDirectory,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    RedirectStandardInput = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                }
            };

            try
            {
                // The child is not waited for; its output is not redirected.
                uploadProcess.Start();
            }
            catch (Exception e)
            {
                config.Logger.Warning("Unable to launch upload client! Reason: "+e.Message);
            }
            finally
            {
                uploadProcess.Dispose();
            }
        }

        /// <summary>
        /// Submits all recorded statistics found at the path defined in the configuration.
        /// Statistics that exceed <see cref="Configuration.UploadThreshold"/> bytes will not be uploaded.
        /// 
        /// Note that this feature will not upload events recorded during the current session.
        /// </summary>
        public void Submit()
        {
            // Nothing is uploaded when recording is off.
            if ( _configuration.RecordLevel == Level.None)
                return;

            if ( _configuration.UploadSlaveExecutable != null)
            {
                // If an upload executable path has been defined use that. Note that
                // the executable will take care of the actual upload and remove uploaded
                // statistics.
                LaunchUploader();
                return;
            }

            // If no upload executable has been defined fall back on the built-in upload code.
            var statisticsThread = new Thread(() =>
            {
                var statisticsSessions = ListStoredSessions(/*all*/true);
                foreach (var session in statisticsSessions)
                {
                    if (session.Length <= _configuration.UploadThreshold)
                    {
                        try
                        {
                            using (var client = new WebClient())
                            {
                                // The configured URL returns the actual upload address as ASCII text.
                                var arr = client.DownloadData(_configuration.UploadURL);
                                var url = System.Text.Encoding.ASCII.GetString(arr);
                                client.UploadFile(url, session.FullName);
                            }
                            // A file is deleted only after a successful upload; failed ones stay
                            // for the next submit.
                            session.Delete();
                        }
                        catch (Exception)
                        {
                            _configuration.Logger.Debug("Unable to upload stored session " + session);
                        }
                    }
                }
            })
            {
                Name = @"StatisticsService Uploader",
                IsBackground = !_configuration.BlockTerminationUntilSubmissionComplete,
            };
            
            statisticsThread.Start();
        }

        /// <summary>
        /// Environment variables in SavePath are not expanded here; returns null if the folder
        /// cannot be created.
        /// </summary>
        protected internal string StatisticsPath()
        {
            var savePath = _configuration.SavePath;
            if (Configuration.DEFAULT.Equals(_configuration.SavePath))
            {
                savePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                savePath = Path.Combine(savePath,@"Tobii\Tobii Interaction Statistics\V1\");
            }

            try
            {
                Directory.CreateDirectory(savePath);
            }
            catch (Exception)
            {
                return null;
            }
            return savePath;
        }

        public List<FileInfo> ListStoredSessions(bool ignoreLocked = true)
        {
            var path = StatisticsPath();
            // No sessions are listed when StatisticsPath returns null.
            if (path == null)
                return new List<FileInfo>();
            var directory = new DirectoryInfo(path);
            var files = (directory.GetFiles("stat*.enc"));

            //select all encrypted files files that match the restrictions
            return (files
                .Where(fileInfo => !ignoreLocked || !InUse(fileInfo))).ToList();
        }

        /// <summary>
        /// Check if the file cannot be opened with exclusive read-write access.
        /// </summary>
        /// <param name="file"></param>
        /// <returns>True if the file is in use or cannot be opened, false if not</returns>
        protected static bool InUse(FileInfo file)
        {
            // Exclusive open fails while another stream holds the file, which marks open sessions.
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (Exception)
            {
                return true;
            }
            finally
            {
                stream?.Close();
            }
            return false;
        }

        #region Timestamper
        public long UTCStartTime
        {
            get { return _utcStartTime; }
        }

        /// <summary>
        /// Returns the current timestamp relative to the first creation of a backend
        /// </summary>
        public long Timestamp()
        {
            // Relative to the timestamper's origin, not wall-clock time.
            return (long) _timestamper.GetTimestampMs();
        }

        /// <summary>
        /// Returns the elapsed time in milliseconds since first creation of a backend
        /// </summary>
        public long Elapsed()
        {
            return Timestamp() - _startTime;
        }
        #endregion
    }
}
