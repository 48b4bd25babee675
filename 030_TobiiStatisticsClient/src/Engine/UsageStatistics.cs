/*
 * Builds a UsageStatistics from a name, version and tracker id, filling in defaults through a
 * chain of Create overloads: a new Configuration, a console logger at ALL, and a NetworkService.
 * The last overload wires storage, timer, machine information, user information and session IO
 * according to the configuration. It then hands them all to the base class constructor.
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
        public static UsageStatistics Create(string name, int version, string trackerId, IStatisticsGuard statisticsGuard = null)
        {
            // A new Configuration has IsSystemService false, so this path always uses per-user
            // storage.
            return Create(name, version, trackerId, new Configuration(),statisticsGuard);
        }

        public static UsageStatistics Create(string name, int version, string trackerId, Configuration configuration, IStatisticsGuard statisticsGuard = null)
        {
            ILogger logger = new ConsoleLogger(LogLevel.ALL);
            return Create(name, version, trackerId, logger, configuration, statisticsGuard);
        }

        public static UsageStatistics Create(string name, int version, string trackerId, ILogger logger, Configuration configuration, IStatisticsGuard statisticsGuard = null)
        {
            return Create(name, version, trackerId, logger, configuration, new NetworkService(),statisticsGuard);
        }

        public static UsageStatistics Create(string name, int version, string trackerId, ILogger logger, Configuration configuration, INetworkService networkService, IStatisticsGuard statisticsGuard = null)
        {
            // Machine information always lives in the system-wide storage, whatever the
            // configuration says about the user.
            var root = FolderStorage.CreateSystemStorage(logger);
            IApplicationInformation applicationInformation = new ApplicationInformation(name, version);
            ITimer timer = NativeTimer.CreateTimer();
            MachineInformation machineInformation = new MachineInformation(root, logger);
            IFolderStorage userStorage;
            IUserInformation userInformation;

            // In system-service mode, user data shares the system root and the user identity comes
            // from machine information. Otherwise a per-user folder under application data holds
            // it.
            if (configuration.IsSystemService)
            {
                userStorage = root;
                userInformation = new UserInformationFromMachineInformation(machineInformation);
            }
            else
            {
                userStorage = FolderStorage.CreateUserStorage(logger);
                userInformation = new UserInformation(userStorage, logger);
            }

            ISessionIO sessionIO;
            ISessionIO normalSessionIO;
            ISessionIO tempDirSessionIO;
            // DeveloperSessionToTempDir, read from the inherited configuration, swaps in a
            // temp-directory session IO that also takes the application information and logger.
            // Only one of the two session IO locals is assigned on either path.
            if (!configuration.DeveloperSessionToTempDir)
            {
                normalSessionIO = new SessionIO(userInformation);
                sessionIO = normalSessionIO;
            }
            else
            {
                tempDirSessionIO = new SessionIOTempDir(applicationInformation, userInformation, logger);
                sessionIO = tempDirSessionIO;
            }


            // A null statisticsGuard is passed through unchanged to the base class.
            return new UsageStatistics(configuration, applicationInformation, logger, timer, userStorage, machineInformation, userInformation, trackerId, sessionIO, networkService, statisticsGuard);
        }

        /// <summary>
        /// Lets a caller supply every dependency directly instead of taking the factory defaults.
        /// </summary>
        public UsageStatistics(ConfigurationCore configuration, IApplicationInformation applicationInformation, ILogger logger, ITimer timer, IFolderStorage userStorage, IMachineInformation machineInformation, IUserInformation userInformation, string trackerId, ISessionIO sessionIO, INetworkService networkService, IStatisticsGuard statisticsGuard = null) : base(configuration, applicationInformation, logger, timer, userStorage, machineInformation, userInformation, trackerId, sessionIO, networkService, statisticsGuard)
        {
        }
    }
}
