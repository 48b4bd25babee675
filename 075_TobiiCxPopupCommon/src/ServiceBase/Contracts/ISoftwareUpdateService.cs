using System.Collections.Generic;
using System.ServiceModel;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.Cx.Popup.Common.ServiceBase.Contracts
{
    /// <summary>
    /// The update service: the software a device's serial number may have, and the updates for the
    /// software a client has installed.
    /// </summary>
    [ServiceContract]
    public interface ISoftwareUpdateService
    {
        /// <summary>
        /// The .NET versions the offered software runs on.
        /// </summary>
        [OperationContract]
        DotNetVersionInfoRange GetRecommendedNetVersion();

        /// <summary>
        /// Where the user gets a .NET version in the recommended range.
        /// </summary>
        [OperationContract]
        string GetNetUpgradeUrl();

        /// <summary>
        /// The software the device with this serial number may have.
        /// </summary>
        [OperationContract]
        List<Software> GetSoftware(string serialNumber);

        /// <summary>
        /// The software with a newer version than the client has, each with its
        /// RecommendedVersion set to the newest version the client's .NET version runs.
        /// </summary>
        [OperationContract]
        List<Software> GetSoftwareUpdatesWithNetVersion(string serialNumber, DotNetVersionInfo netVersion, System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions);

        [OperationContract]
        List<Software> GetSoftwareUpdates(string serialNumber, System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions);

        [OperationContract]
        void Log(SoftwareUpdateLogItem item);
    }
}
