/*
 * Redirects statistics to a plain-text file in the system temp directory instead of the supplied
 * location. Each writer it creates logs a warning with the chosen path. Reading sessions is not
 * supported, and ReadSession always throws. The user information passed to the constructor is not
 * kept.
 */
using System;
using System.IO;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils.IO.Session.Text;

namespace Tobii.Statistics.Client.Utils.IO.Session
{
    public class SessionIOTempDir : ISessionIO
    {
        private readonly IApplicationInformation _applicationInformation;
        private readonly ILogger _logger;

        public SessionIOTempDir(IApplicationInformation applicationInformation, IUserInformation userInformation,
            ILogger logger)
        {
            _applicationInformation = applicationInformation;
            _logger = logger;
        }

        public ISessionFileWriter CreateWriter(IFile file)
        {
            // The supplied IFile is ignored. A new GUID in every name gives each call its own
            // file, for example stats.MyApp.<guid>.txt when the application name is MyApp.
            var tempfile = Path.Combine(Path.GetTempPath(),
                $"stats.{_applicationInformation.Name}.{Guid.NewGuid()}.txt");
            _logger.Warning("Redirecting statistics to temporary directory. These sessions will not be uploaded (and don't show up in CLI).");
            _logger.Warning(tempfile);
            return new TextualSessionFileWriter(tempfile);
        }

        public ISessionFile ReadSession(IFile file)
        {
            throw new Exception("Not implemented in SessionIOTempDir.");
        }
    }
}
