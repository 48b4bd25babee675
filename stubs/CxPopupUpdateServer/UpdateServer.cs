// Stands in for the update server of 026 Tobii.UpdateNotifier (the pop-up programs' software
// update, ping and user registration services), which can't be had. It answers the WCF operations
// the notifier calls over basic HTTP from a catalogue file (see Catalogue.cs):
//   <base>/SoftwareUpdateService     GetRecommendedNetVersion, GetNetUpgradeUrl, GetSoftware,
//                                    GetSoftwareUpdates(WithNetVersion), Log
//   <base>/PingService               Ping
//   <base>/UserRegistrationService   UpdateVipUser
// An update is offered for a software of the serial number's product when the catalogue has a
// version of it newer than the one the client has installed (released, or any when the client
// asks for unreleased ones) that the client's .NET version runs; that version becomes the
// software's RecommendedVersion.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace CxPopupUpdateServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UpdateServer : ISoftwareUpdateService, IPingService, IUserRegistrationService, IDisposable
    {
        public const string DefaultBaseAddress = "http://127.0.0.1:8733/";

        private readonly Catalogue _catalogue;
        private readonly ServiceHost _host;
        private readonly List<SoftwareUpdateLogItem> _log = new List<SoftwareUpdateLogItem>();
        private readonly List<UserInfo> _users = new List<UserInfo>();

        public UpdateServer(Catalogue catalogue, string baseAddress)
        {
            _catalogue = catalogue;
            _host = new ServiceHost(this, new Uri(baseAddress));
            _host.AddServiceEndpoint(typeof(ISoftwareUpdateService), new BasicHttpBinding { MaxReceivedMessageSize = 10 * 1024 * 1024 }, "SoftwareUpdateService");
            _host.AddServiceEndpoint(typeof(IPingService), new BasicHttpBinding(), "PingService");
            _host.AddServiceEndpoint(typeof(IUserRegistrationService), new BasicHttpBinding(), "UserRegistrationService");
        }

        /// <summary>The log items clients have sent.</summary>
        public IReadOnlyList<SoftwareUpdateLogItem> LogItems
        {
            get { lock (_log) return _log.ToList(); }
        }

        public void Start()
        {
            _host.Open();
        }

        public void Dispose()
        {
            _host.Close();
        }

        public bool Ping()
        {
            return true;
        }

        public DotNetVersionInfoRange GetRecommendedNetVersion()
        {
            return _catalogue.RecommendedNetVersion;
        }

        public string GetNetUpgradeUrl()
        {
            return _catalogue.NetUpgradeUrl;
        }

        public List<Software> GetSoftware(string serialNumber)
        {
            return ProductSoftware(serialNumber).ToList();
        }

        public List<Software> GetSoftwareUpdatesWithNetVersion(string serialNumber, DotNetVersionInfo netVersion, System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions)
        {
            var updates = new List<Software>();
            foreach (var software in ProductSoftware(serialNumber))
            {
                var installed = (clientsCurrentSoftware ?? new List<Software>()).FirstOrDefault(c => c.Name == software.Name);
                var newest = software.Versions
                    .Where(v => (v.Released || allowUnreleasedVersions) && (netVersion == null || netVersion.Version >= v.DotNetDependency))
                    .LastOrDefault();
                if (newest == null
                    || (installed == null && newest.UpdateOnlyIfSoftwareIsInstalled)
                    || (installed?.CurrentVersion?.FullVersion != null && installed.CurrentVersion.FullVersion >= newest.FullVersion))
                {
                    continue;
                }

                updates.Add(new Software
                {
                    Id = software.Id,
                    Name = software.Name,
                    ProductCode = installed?.ProductCode ?? software.ProductCode,
                    Language = installed?.Language,
                    IsAutoUpdateClient = software.IsAutoUpdateClient,
                    IsEyeControlSuite = software.IsEyeControlSuite,
                    DisplayNames = software.DisplayNames,
                    CloseApplications = software.CloseApplications,
                    Versions = software.Versions,
                    CurrentVersion = installed?.CurrentVersion,
                    RecommendedVersion = newest
                });
            }

            return updates;
        }

        public List<Software> GetSoftwareUpdates(string serialNumber, System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions)
        {
            return GetSoftwareUpdatesWithNetVersion(serialNumber, null, clientVersion, clientsCurrentSoftware, allowUnreleasedVersions);
        }

        public void Log(SoftwareUpdateLogItem item)
        {
            lock (_log)
            {
                _log.Add(item);
            }

            Console.WriteLine($"{item.UnitSerialNumber} ({item.ClientVersion}): {item.Text}");
        }

        public long UpdateVipUser(UserInfo userInfo)
        {
            lock (_users)
            {
                var known = _users.FindIndex(u => u.UniqueID == userInfo.UniqueID);
                if (known >= 0)
                {
                    _users[known] = userInfo;
                    return known + 1;
                }

                _users.Add(userInfo);
                return _users.Count;
            }
        }

        private IEnumerable<Software> ProductSoftware(string serialNumber)
        {
            var code = serialNumber != null && serialNumber.Contains("-") ? serialNumber.Substring(0, serialNumber.IndexOf('-')) : serialNumber;
            List<Software> software;
            return code != null && _catalogue.Products.TryGetValue(code, out software) ? software : Enumerable.Empty<Software>();
        }
    }
}
