/*
 * Gives the engine one place to list, open, walk and delete this app's session files, all found
 * through folder storage by the application name. Read turns any failure into a debug log and
 * null, IterateOpenableFiles builds on it to skip files that cannot be opened, and
 * DeleteAllSessions swallows per-file errors.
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

        public SessionFileHelper(IApplicationInformation applicationInformation, IFolderStorage folderStorage,
            ILogger logger, ISessionIO sessionIO)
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

        public ISessionFile Read(IFile sessionFile)
        {
            try
            {
                return _sessionIO.ReadSession(sessionFile);
            }
            catch (Exception e)
            {
                _logger.Debug("Unable to read " + sessionFile.Name + ". Reason: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Each opened session is disposed after its callback even if the callback throws; that
        /// exception then leaves the loop and the remaining files are not visited.
        /// </summary>
        public void IterateOpenableFiles(Action<IFile, ISessionFile> callback)
        {
            foreach (var file in ListSessionFilesForThisApp())
            {
                var session = Read(file);
                if (session != null)
                {
                    try
                    {
                        callback(file, session);
                    }
                    finally
                    {
                        session.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// A file that cannot be deleted is skipped silently, so the rest are still tried.
        /// </summary>
        public void DeleteAllSessions()
        {
            foreach (var file in ListSessionFilesForThisApp())
            {
                try
                {
                    file.Delete();
                }
                catch (Exception) { }
            }
        }
    }
}
