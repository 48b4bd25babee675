/*
 * Wraps session-file access for the current app. Listing goes through folder storage keyed by the
 * app name. Reading goes through the session IO and turns any failure into null plus a debug log.
 * CacheMaintenance uses that null to find unreadable files, IterateOpenableFiles uses it to skip
 * them, and DeleteAllSessions removes every listed file.
 */
using System;
using System.Collections.Generic;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Engine
{
    public class SessionFileHelper
    {
        private readonly IApplicationInformation _applicationInformation;
        private readonly IFolderStorage _folderStorage;
        private readonly ILogger _logger;
        private readonly ISessionIO _sessionIO;

        public SessionFileHelper(IApplicationInformation applicationInformation, IFolderStorage folderStorage, ILogger logger, ISessionIO sessionIO)
        {
            _applicationInformation = applicationInformation;
            _folderStorage = folderStorage;
            _logger = logger;
            _sessionIO = sessionIO;
        }

        public IEnumerable<IFile> ListSessionFilesForThisApp()
        {
            return _folderStorage.ListApplicationSessions(_applicationInformation.Name);
        }

        /// <summary>
        /// The caller owns the returned session and must dispose it; null means reading threw.
        /// </summary>
        public ISessionFile Read(IFile sessionFile)
        {
            try
            {
                return _sessionIO.ReadSession(sessionFile);
            }
            catch (Exception ex)
            {
                _logger.Debug("Unable to read " + sessionFile.Name + ". Reason: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Calls the callback only for files that can be opened, and disposes each session
        /// afterwards. If the callback throws, that session is still disposed.
        /// </summary>
        public void IterateOpenableFiles(Action<IFile, ISessionFile> callback)
        {
            foreach (var f in ListSessionFilesForThisApp())
            {
                var session = Read(f);
                if (session != null)
                {
                    try
                    {
                        callback(f, session);
                    }
                    finally
                    {
                        session.Dispose();
                    }
                }
            }
        }

        public void DeleteAllSessions()
        {
            // The listing is taken fresh on each call, so files created after it are not touched.
            foreach (var f in ListSessionFilesForThisApp())
            {
                try
                {
                    // A failing delete is swallowed, so the remaining files are still tried.
                    f.Delete();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
