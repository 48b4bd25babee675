// The software catalogue the stand-in update server answers from (see UpdateServer.cs), read from
// an XML file:
//   <catalogue netMinimum="4.0" netMaximum="4.8" netUpgradeUrl="http://...">
//     <product code="TDG13">                     (a serial number's text before its first '-')
//       <software name="..." productCode="{...}" autoUpdateClient="false" eyeControlSuite="false">
//         <displayName name="..."/>               (other names the software is installed under)
//         <closeApplication processName="..." applicationName="..."/>
//         <version number="1.2.0.0" file="file:///... or http://..." md5="..."
//                  installCommand="..." installArgument="... {0} ..." released="true"
//                  dotNetVersion="4.5" onlyIfInstalled="false" uninstallFirst="false"
//                  requiresOsRestart="false" requiresApplicationRestart="false" licensingInformation="...">
//           <beforeInstall command="..." arguments="..." waitForExit="true"/>
//           <afterInstall command="..." arguments="..." waitForExit="true"/>
//         </version>
//       </software>
//     </product>
//   </catalogue>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Version = Tobii.Cx.Popup.Server.Data.DomainModel.Version;

namespace CxPopupUpdateServer
{
    public class Catalogue
    {
        public DotNetVersionInfoRange RecommendedNetVersion { get; private set; }

        public string NetUpgradeUrl { get; private set; }

        /// <summary>The software of each product code.</summary>
        public Dictionary<string, List<Software>> Products { get; } = new Dictionary<string, List<Software>>(StringComparer.OrdinalIgnoreCase);

        public static Catalogue Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var catalogue = new Catalogue { NetUpgradeUrl = (string)root.Attribute("netUpgradeUrl") };
            if (root.Attribute("netMinimum") != null)
            {
                catalogue.RecommendedNetVersion = new DotNetVersionInfoRange(
                    System.Version.Parse((string)root.Attribute("netMinimum")),
                    System.Version.Parse((string)root.Attribute("netMaximum") ?? "999.999"),
                    DotNetVersionType.Net);
            }

            var id = 0L;
            foreach (var product in root.Elements("product"))
            {
                catalogue.Products[(string)product.Attribute("code")] = product.Elements("software").Select(s => new Software
                {
                    Id = ++id,
                    Name = (string)s.Attribute("name"),
                    ProductCode = (string)s.Attribute("productCode"),
                    IsAutoUpdateClient = (bool?)s.Attribute("autoUpdateClient") ?? false,
                    IsEyeControlSuite = (bool?)s.Attribute("eyeControlSuite") ?? false,
                    DisplayNames = s.Elements("displayName").Select(d => new SoftwareDisplayName { Name = (string)d.Attribute("name") }).ToArray(),
                    CloseApplications = s.Elements("closeApplication").Select(c => new CloseApplication
                    {
                        ProcessName = (string)c.Attribute("processName"),
                        ApplicationName = (string)c.Attribute("applicationName")
                    }).ToArray(),
                    Versions = s.Elements("version").Select(ReadVersion).OrderBy(v => v.FullVersion).ToArray()
                }).ToList();
            }

            return catalogue;
        }

        private static Version ReadVersion(XElement v)
        {
            var licensing = (string)v.Attribute("licensingInformation");
            return new Version
            {
                FullVersion = System.Version.Parse((string)v.Attribute("number")),
                FileLocation = (string)v.Attribute("file"),
                FileMd5Sum = (string)v.Attribute("md5"),
                InstallCommand = (string)v.Attribute("installCommand"),
                InstallArgument = (string)v.Attribute("installArgument"),
                Released = (bool?)v.Attribute("released") ?? true,
                DotNetDependency = System.Version.Parse((string)v.Attribute("dotNetVersion") ?? "0.0"),
                UpdateOnlyIfSoftwareIsInstalled = (bool?)v.Attribute("onlyIfInstalled") ?? false,
                RunUninstallBeforeInstaller = (bool?)v.Attribute("uninstallFirst") ?? false,
                RequiresOsRestart = (bool?)v.Attribute("requiresOsRestart") ?? false,
                RequiresApplicationRestart = (bool?)v.Attribute("requiresApplicationRestart") ?? false,
                VersionLicensingInformation = licensing == null ? null : new VersionLicensingInformation { LicensingInformation = licensing },
                BeforeInstallCommands = ReadCommands(v, "beforeInstall"),
                AfterInstallCommands = ReadCommands(v, "afterInstall")
            };
        }

        private static InstallSupportCommand[] ReadCommands(XElement version, string name)
        {
            var order = 0;
            return version.Elements(name).Select(c => new InstallSupportCommand
            {
                Command = (string)c.Attribute("command"),
                Arguments = (string)c.Attribute("arguments"),
                WaitForExit = (bool?)c.Attribute("waitForExit") ?? true,
                Order = ++order
            }).ToArray();
        }
    }
}
