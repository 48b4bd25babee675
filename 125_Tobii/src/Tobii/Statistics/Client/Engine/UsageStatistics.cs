/*
 * Builds a ready-to-use statistics client from a name and a packed version, filling in any
 * defaults the caller leaves out. The overloads chain: with no configuration a fresh Configuration
 * is used, and with no logger a console logger at LogLevel.ALL. The last overload creates the
 * storage, identity, session I/O, timer and network objects. It then passes them all to the
 * constructor, which hands them unchanged to the base class.
 */
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.IO.Filesystem;
using Tobii.Statistics.Client.Utils.IO.Session;
using Tobii.Statistics.Client.Utils.Network;
using Tobii.Statistics.Client.Utils.Timer;


namespace Tobii.Statistics.Client.Engine
{
    public class UsageStatistics : UsageStatisticsCore
    {
        public static UsageStatistics Create(string name, int version)
        {
            return Create(name, version, new Configuration());
        }

        public static UsageStatistics Create(string name, int version, Configuration configuration)
        {
            var logger = new ConsoleLogger(LogLevel.ALL);
            return Create(name, version, logger, configuration);
        }

        public static UsageStatistics Create(string name, int version, ILogger logger, Configuration configuration)
        {
            var systemStorage = FolderStorage.CreateSystemStorage(logger);
            var applicationInformation = new ApplicationInformation(name, version);
            var timer = NativeTimer.CreateTimer();

            var machineInformation = new MachineInformation(systemStorage, logger);

            IFolderStorage userStorage;
            IUserInformation userInformation;

            // In system-service mode the user folder is the system folder itself, and the user
            // identity is taken from machine information instead of being built over a per-user
            // folder.
            if (configuration.IsSystemService)
            {
                userStorage = systemStorage;
                userInformation = new UserInformationFromMachineInformation(machineInformation);
            }
            else
            {
                userStorage = FolderStorage.CreateUserStorage(logger);
                userInformation = new UserInformation(userStorage, logger);
            }
            
            ISessionIO sessionIO;
            // DeveloperSessionToTempDir switches session output to a temp-directory writer, which
            // also receives the application information and the logger.
            if(!configuration.DeveloperSessionToTempDir)
            {
                sessionIO = new SessionIO(userInformation);
            } 
            else
            {
                sessionIO = new SessionIOTempDir(applicationInformation, userInformation, logger);
            }

            var networkService = new NetworkService();
            return new UsageStatistics(configuration, applicationInformation, logger, timer, userStorage, machineInformation, userInformation, sessionIO, networkService);
        }

        /// <summary>
        /// Takes every dependency explicitly, so any of them can be replaced instead of using what
        /// Create builds.
        /// </summary>
        public UsageStatistics(ConfigurationCore configuration, IApplicationInformation applicationInformation, ILogger logger, ITimer timer, IFolderStorage userStorage, IMachineInformation machineInformation, IUserInformation userInformation, ISessionIO sessionIO, INetworkService networkService) : 
            base(configuration, applicationInformation, logger, timer, userStorage, machineInformation, userInformation, sessionIO, networkService)
        {
        }
    }
}
