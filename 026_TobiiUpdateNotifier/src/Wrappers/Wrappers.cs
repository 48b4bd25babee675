/*
 * Adapts the ping service client, the registry helper and the software update service client to
 * the interfaces the updater uses. Each wrapper creates one inner object, forwards every call to
 * it unchanged and disposes it in Dispose. WrapperFactory chooses between these real objects and
 * mock implementations through a static IsMock flag shared by the whole process. Each factory
 * method that returns a client, wrapper or helper constructs a new object, so every caller gets
 * its own instance. Set the flag before calling the factory, because objects already handed out
 * keep the kind chosen when they were created.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using Microsoft.Win32;
using Tobii.Cx.Popup.Common;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.ServiceBase;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Version = System.Version;

namespace Tobii.UpdateNotifier.Wrappers
{
    // Wrapper for Ping Service Client
    public class PingServiceWrapper : IPingService, IDisposablePingService
    {
        /// <summary>
        /// Created with the wrapper and disposed with it, and both Ping and Channel go through this
        /// one client.
        /// </summary>
        private readonly PingServiceClient _client;

        public PingServiceWrapper()
        {
            _client = new PingServiceClient();
        }

        public bool Ping()
        {
            return _client.Ping();
        }

        /// <summary>
        /// Returns the inner client's channel rather than this wrapper, so calls made through it
        /// bypass the wrapper.
        /// </summary>
        public IPingService Channel { get { return _client.Channel; }}
        public void Dispose()
        {
            _client.Dispose();
        }
    }

    // Wrapper for Registry Helper
    public class RegistryHelperWrapper : IRegistryHelper, IDisposableRegistryHelper
    {
        private readonly RegistryHelper _regHelper;

        /// <summary>
        /// Defaults to the LocalMachine hive with an empty subkey, which is what the parameterless
        /// factory call uses on the real path.
        /// </summary>
        public RegistryHelperWrapper() : this(RegistryHive.LocalMachine, string.Empty) {}
        public RegistryHelperWrapper(RegistryHive hive) : this(hive, string.Empty) {}
        public RegistryHelperWrapper(RegistryHive hive, string subKey)
        {
            _regHelper = new RegistryHelper(hive, subKey);
        }

        public RegistryKey BaseKey
        {
            get { return _regHelper.BaseKey; }
            set { _regHelper.BaseKey = value; }
        }

        public string Subkey
        {
            get { return _regHelper.Subkey; }
            set { _regHelper.Subkey = value; }
        }

        public string ReadKey(string keyName)
        {
            return _regHelper.ReadKey(keyName);
        }

        /// <summary>
        /// The overloads without a flush argument pass false for it, so a flush happens only when
        /// the caller asks for one.
        /// </summary>
        public bool WriteKey(string keyName, object value)
        {
            return _regHelper.WriteKey(keyName, value, false);
        }

        public bool WriteKey(string keyName, object value, bool flush)
        {
            return _regHelper.WriteKey(keyName, value, flush);
        }

        public bool WriteKey(string keyName, object value, RegistryValueKind registryValueKind)
        {
            return _regHelper.WriteKey(keyName, value, registryValueKind, false);
        }

        public bool WriteKey(string keyName, object value, RegistryValueKind registryValueKind, bool flush)
        {
            return _regHelper.WriteKey(keyName, value, registryValueKind, flush);
        }

        public bool DeleteKey(string keyName)
        {
            return _regHelper.DeleteKey(keyName);
        }

        public bool DeleteSubkey()
        {
            return _regHelper.DeleteSubkey();
        }

        public bool DeleteSubkeyTree()
        {
            return _regHelper.DeleteSubkeyTree();
        }

        public void Close()
        {
            _regHelper.Close();
        }

        public void Dispose()
        {
            _regHelper.Dispose();
        }
    }

    // Wrapper for Software Update Service Client
    class SoftwareUpdateServiceClientWrapper : ISoftwareUpdateInterfaceWrapper, ISoftwareUpdateService
    {
        /// <summary>
        /// One service client per wrapper, so every call through the same wrapper shares it until
        /// Dispose.
        /// </summary>
        private readonly SoftwareUpdateServiceClient _myClient;

        public SoftwareUpdateServiceClientWrapper()
        {
            _myClient = new SoftwareUpdateServiceClient();
        }

        public DotNetVersionInfoRange GetRecommendedNetVersion()
        {
            return _myClient.GetRecommendedNetVersion();
        }

        public string GetNetUpgradeUrl()
        {
            return _myClient.GetNetUpgradeUrl();
        }

        public List<Software> GetSoftware(string serialNumber)
        {
            return _myClient.GetSoftware(serialNumber);
        }

        public List<Software> GetSoftwareUpdatesWithNetVersion(string serialNumber, DotNetVersionInfo netVersion,
            Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions)
        {
            return _myClient.GetSoftwareUpdatesWithNetVersion(serialNumber, netVersion, clientVersion,
                clientsCurrentSoftware, allowUnreleasedVersions);
        }

        public List<Software> GetSoftwareUpdates(string serialNumber, Version clientVersion,
            List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions)
        {
            return _myClient.GetSoftwareUpdates(serialNumber, clientVersion, clientsCurrentSoftware,
                allowUnreleasedVersions);
        }

        public void Log(SoftwareUpdateLogItem item)
        {
            _myClient.Log(item);
        }

        public void Dispose()
        {
            _myClient.Dispose();
        }
    }

    internal class WrapperFactory
    {
        /// <summary>
        /// Because this is static, one setting applies to every factory call in the process. It is
        /// read on each call, so changing it affects only objects created afterwards.
        /// </summary>
        private static bool _mock;

        public static bool IsMock
        { get { return _mock;} set { _mock = value; } }
        
        internal static IDisposablePingService GetPingServiceClient()
        {
            // When IsMock is true, a MockPingService is returned instead of a wrapper around a
            // real service client.
            if (_mock)
            {
                return new MockPingService();
            }

            return new PingServiceWrapper();
        }

        internal static ISoftwareUpdateInterfaceWrapper GetSoftwareUpdateInterface()
        {
            if (_mock)
            {
                return new MockSoftwareUpdateServer();
            }

            return new SoftwareUpdateServiceClientWrapper();
        }

        /// <summary>
        /// The name and serial number providers reach only the real DownloadManagerWrapper, and the
        /// mock is built without them.
        /// </summary>
        internal static IDownloadManagerWrapper GetDownloadManagerWrapper(INameProvider nameProvider, ISerialNumberProvider serialNumberProvider)
        {
            if (_mock)
            {
                return new MockDownloadManagerWrapper();
            }
            else
            {
                return new DownloadManagerWrapper(nameProvider, serialNumberProvider);
            }
        }

        /// <summary>
        /// Unlike the other factory methods, this returns data rather than an object. It returns
        /// the list built from the server's catalogue by either the mock or the Windows
        /// installed-software utility.
        /// </summary>
        internal static List<Software> GetCurrentSoftware(IDictionary<string, Software> availableSoftwareOnServer)
        {
            if (_mock)
            {
                return MockWindowsInstallSoftwareInfoUtils.GetCurrentSoftware(availableSoftwareOnServer);
            }
            return WindowsInstalledSoftwareInfoUtils.GetCurrentSoftware(availableSoftwareOnServer);
        }

        /// <summary>
        /// Uses the same source as GetCurrentSoftware, so the installed check and the
        /// current-software list come from the same mock or real view of the machine.
        /// </summary>
        internal static InstallationStateResult IsInstalled(Software software)
        {
            if (_mock)
            {
                return MockWindowsInstallSoftwareInfoUtils.IsInstalled(software);
            }

            return WindowsInstalledSoftwareInfoUtils.IsInstalled(software);
        }

        /// <summary>
        /// The three GetRegistryHelper overloads mirror the wrapper's constructors and hand on the
        /// same hive and subkey arguments to whichever implementation IsMock selects.
        /// </summary>
        internal static IDisposableRegistryHelper GetRegistryHelper()
        {
            if (_mock)
            {
                return new MockRegistryHelper();
            }

            return new RegistryHelperWrapper();
        }

        internal static  IDisposableRegistryHelper GetRegistryHelper(Microsoft.Win32.RegistryHive hive)
        {
            if (_mock)
            {
                return new MockRegistryHelper(hive);
            }

            return new RegistryHelperWrapper(hive);
        }

        internal static IDisposableRegistryHelper GetRegistryHelper(Microsoft.Win32.RegistryHive hive, string subKey)
        {
            if (_mock)
            {
                return new MockRegistryHelper(hive, subKey);
            }

            return new RegistryHelperWrapper(hive, subKey);
        }
    }
}
