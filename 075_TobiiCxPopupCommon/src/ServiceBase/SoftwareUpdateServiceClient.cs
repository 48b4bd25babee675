using System.Collections.Generic;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.Cx.Popup.Common.ServiceBase
{
    public class SoftwareUpdateServiceClient : ServiceClientBase<ISoftwareUpdateService>, ISoftwareUpdateService
    {
        public DotNetVersionInfoRange GetRecommendedNetVersion()
        {
            return Channel.GetRecommendedNetVersion();
        }

        public string GetNetUpgradeUrl()
        {
            return Channel.GetNetUpgradeUrl();
        }

        public List<Software> GetSoftware(string serialNumber)
        {
            return Channel.GetSoftware(serialNumber);
        }

        public List<Software> GetSoftwareUpdatesWithNetVersion(string serialNumber, DotNetVersionInfo netVersion, System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions)
        {
            return Channel.GetSoftwareUpdatesWithNetVersion(serialNumber, netVersion, clientVersion, clientsCurrentSoftware, allowUnreleasedVersions);
        }

        public List<Software> GetSoftwareUpdates(string serialNumber, System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions)
        {
            return Channel.GetSoftwareUpdates(serialNumber, clientVersion, clientsCurrentSoftware, allowUnreleasedVersions);
        }

        public void Log(SoftwareUpdateLogItem item)
        {
            Channel.Log(item);
        }
    }
}
