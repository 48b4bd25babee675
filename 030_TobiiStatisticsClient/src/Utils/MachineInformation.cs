/*
 * Supplies machine and user identities, each persisted in a file in its own folder storage. Both
 * are seeded with the legacy user ID, which is Guid.Empty when none exists.
 * UserInformationFromMachineInformation reuses the machine ID as the user ID. UserInformation
 * keeps its own ID, which can be replaced through its setter.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Utils.Legacy;

namespace Tobii.Statistics.Client.Utils
{
    public class MachineInformation : IMachineInformation
    {
        private readonly PersistantGuid _persistantGuid;

        public MachineInformation(IFolderStorage machineStorage, ILogger logger)
        {
            var legecyUserID = LegacyUserIDImporter.GetLegecyUserID();
            var f = machineStorage.File("machine.id");
            // The legacy ID is passed on together with the storage file. What PersistantGuid does
            // with them is decided there.
            _persistantGuid = new PersistantGuid(logger, f, legecyUserID);
        }

        public Guid MachineID => _persistantGuid.Guid;
    }

    public class UserInformationFromMachineInformation : IUserInformation
    {
        private readonly IMachineInformation _machineInformation;

        public UserInformationFromMachineInformation(IMachineInformation machineInformation)
        {
            _machineInformation = machineInformation;
        }

        /// <summary>
        /// The ID is read live on each access, so it always matches the current machine ID.
        /// </summary>
        public Guid UserID => _machineInformation.MachineID;
    }

    public class UserInformation : IUserInformation
    {
        private readonly PersistantGuid _persistantGuid;

        public UserInformation(IFolderStorage userFolderStorage, ILogger logger)
        {
            var legecyUserID = LegacyUserIDImporter.GetLegecyUserID();
            var f = userFolderStorage.File("user.id");
            _persistantGuid = new PersistantGuid(logger, f, legecyUserID);
        }

        public Guid UserID
        {
            get => _persistantGuid.Guid;
            // The new value goes to PersistantGuid. Any SessionIO that uses this object derives
            // its encryption key from the updated ID.
            set => _persistantGuid.Guid = value;
        }
    }
}
