/*
 * Fakes the software update service with one product held in memory, and fakes the local
 * installed-software list with a temporary file of quoted, semicolon-separated lines. The
 * product's server version carries an install argument that, passed to the helper script, rewrites
 * that file with the product's new line. IsInstalled and GetCurrentSoftware reload the file on
 * each call, so they see such a rewrite. The update queries return the server products the client
 * already reports, matched by name, with the client's current version copied onto them.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using System.IO;
using System;
using Tobii.Cx.Popup.Common.Logging;
using Version = Tobii.Cx.Popup.Server.Data.DomainModel.Version;

namespace Tobii.UpdateNotifier.Wrappers
{
    public class MockSoftwareUpdateServer : ISoftwareUpdateInterfaceWrapper
    {
        class MySoftware : Software
        {

        }

        /// <summary>
        /// Set by CreateHelperTools to the script path in the temp folder; CreateVersion reads
        /// whatever value it holds at that moment.
        /// </summary>
        static string replaceToolPath = "";

        /// <summary>
        /// Shared across instances and incremented before each use, so the first product created
        /// gets build 1001 and each later one the next number.
        /// </summary>
        static int buildnr = 1000;

        private List<Software> list = new List<Software>();

        public MockSoftwareUpdateServer()
        {
            AddSoftware("B9710AD0-A2AF-4C47-A429-461E97A135E0", "MyProductADisplayName");

            CreateHelperTools();
        }

        /// <summary>
        /// Writes the batch script only if it is not already there. The script deletes the file
        /// named by its second argument and then echoes its first argument into it as the only
        /// line.
        /// </summary>
        private void CreateHelperTools()
        {
            replaceToolPath = Path.GetTempPath() + @"\replace.bat";
            if(File.Exists(replaceToolPath)) return;

            StreamWriter sw = new StreamWriter(replaceToolPath);
            sw.WriteLine("REM replace contents in file (arg %2) with line in (arg %1)");
            sw.WriteLine("del %2");
            sw.WriteLine("echo %1 >> %2");
            sw.Close();
        }

        private Version CreateVersion(string name, int build, string subKeyName)
        {
            var version = new Version()
            {
                Major = 1,
                Minor = 1,
                Build = build,
                Revision = 1
            };

            // Describes the installed-list entry as it should look after this version is
            // installed: same display name, the new version string, and the product code as subkey
            // name.
            var item = new MockWindowsInstallSoftwareInfoUtils.UninstallListItem();
            item.DisplayName = name;
            item.DisplayVersion = version.VersionAsString;
            item.LanguageValue = 1033;
            item.SubKeyName = subKeyName;

              version.InstallCommand = replaceToolPath;
              // The argument is the item's quoted line followed by the quoted list file path; e.g.
              // an item P, Name, version V, 1033 becomes "P;Name;V;1033" and then the path.
              version.InstallArgument = item + " \"" + MockWindowsInstallSoftwareInfoUtils.uninstallList.UninstallListFile + "\"";

            version.FileLocation = "Mockfjärd";

            return version;
        }

        private void AddSoftware(string productCode, string name)
        {
            var software = new Software(){Name = name,Id = 1};

            var displayName = new SoftwareDisplayName()
            {
                Id = 1, 
                Name = name
            };


            software.DisplayNames = new[] { displayName };

            software.ProductCode = productCode;

            var versions = new List<Version>();
            ++buildnr;
            var version = CreateVersion(name, buildnr, software.ProductCode);
            versions.Add(version);
            software.Versions = versions.ToArray();
            software.RecommendedVersion = version;

            list.Add(software);
        }

        public DotNetVersionInfoRange GetRecommendedNetVersion()
        {
            return new DotNetVersionInfoRange(new System.Version(1,1), new System.Version(2,1), DotNetVersionType.DotNet40Full);
        }

        public string GetNetUpgradeUrl()
        {
            return "";
        }

        public List<Software> GetSoftware(string serialNumber)
        {
            return list;
        }

        /// <summary>
        /// Only the client list is used. ToDictionary is rebuilt for every server product and
        /// throws ArgumentException if two client entries share a name. Matches are the shared
        /// objects in the list, so their CurrentVersion is overwritten in place and stays set for
        /// later calls.
        /// </summary>
        public List<Software> GetSoftwareUpdatesWithNetVersion(string serialNumber, DotNetVersionInfo netVersion,
            System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions)
        {
            var newestSoftwareList = new List<Software>();
            foreach(var software in list)
            {
            	var csDict = clientsCurrentSoftware.ToDictionary(cs => cs.Name);
                if (csDict.ContainsKey(software.Name))
                {
                    var currentSoftware = csDict[software.Name];
                    software.CurrentVersion = currentSoftware.CurrentVersion;
                    newestSoftwareList.Add(software);
                }
            }
            return newestSoftwareList;
        }

        /// <summary>
        /// Same name matching as GetSoftwareUpdatesWithNetVersion, without the .NET version
        /// argument.
        /// </summary>
        public List<Software> GetSoftwareUpdates(string serialNumber, System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions)
        {
            var newestSoftwareList = new List<Software>();
            foreach (var software in list)
            {
                var csDict = clientsCurrentSoftware.ToDictionary(cs => cs.Name);
                if (csDict.ContainsKey(software.Name))
                {
                    var currentSoftware = csDict[software.Name];
                    software.CurrentVersion = currentSoftware.CurrentVersion;
                    newestSoftwareList.Add(software);
                }
            }
            return newestSoftwareList;
        }

        public void Log(SoftwareUpdateLogItem item)
        {
        }

        public void Dispose()
        {
        }
    }

    class MockWindowsInstallSoftwareInfoUtils
    {
        /// <summary>
        /// The single shared list; ReadFromFile and WriteToFile on any UninstallList instance act
        /// on this one.
        /// </summary>
        public static UninstallList uninstallList;

        static MockWindowsInstallSoftwareInfoUtils()
        {
            uninstallList = new UninstallList();

            InitMockUninstalList();

        }

        /// <summary>
        /// Seeds one entry whose version has build 1000, one below the first build the server hands
        /// out, and writes it to the file.
        /// </summary>
        private static void InitMockUninstalList()
        {
            uninstallList.Clear();
            uninstallList.Add(new UninstallListItem()
            {
                SubKeyName = "B9710AD0-A2AF-4C47-A429-461E97A135E0",
                DisplayName = "MyProductADisplayName",
                DisplayVersion = "1.1.1000.1",
                LanguageValue = 1033
            });

            uninstallList.WriteToFile();
        }

        /// <summary>
        /// Reloads the file, then for each server product adds one entry per list line whose
        /// display name is among the product's names. The name is looked up with the display name
        /// as dictionary key, so a dictionary keyed otherwise throws KeyNotFoundException. A
        /// malformed version string makes System.Version throw.
        /// </summary>
        internal static List<Software> GetCurrentSoftware(IDictionary<string, Software> availableSoftwareOnServer)
        {
            uninstallList.ReadFromFile();

            List<Software> currentSoftware = new List<Software>();

            foreach (var avSoftware in availableSoftwareOnServer.Values)
            {
                foreach (var item in uninstallList)
                {
                    if (avSoftware.AllNames.Contains(item.DisplayName))
                    {
                        var software = new Software
                        {
                            Name = availableSoftwareOnServer[item.DisplayName].Name,
                            CurrentVersion = new Version()
                            {
                                FullVersion = new System.Version(item.DisplayVersion)
                            },
                            ProductCode = item.SubKeyName,
                            Language = item.LanguageValue
                        };

                        currentSoftware.Add(software);
                    }
                }
            }

            return currentSoftware;
        }

        internal class UninstallList : List<UninstallListItem>
        {

            /// <summary>
            /// GetTempFileName creates an empty file with a unique name when the list is
            /// constructed.
            /// </summary>
            public readonly string UninstallListFile = Path.GetTempFileName();


            /// <summary>
            /// Clears the shared list and adds one item per line until end of file; the reader is
            /// closed in finally even when parsing a line throws.
            /// </summary>
            public void ReadFromFile()
            {
                StreamReader sr = null;
                try
                {
                    MockWindowsInstallSoftwareInfoUtils.uninstallList.Clear();
                    sr = new StreamReader(UninstallListFile);
                    
                    string line;
                    do
                    {
                        line = sr.ReadLine();
                        if (line != null)
                        {
                            MockWindowsInstallSoftwareInfoUtils.uninstallList.Add(new UninstallListItem(line));
                        }
                    } while (line != null);
                }
                finally
                {
                    if (sr != null) sr.Close();
                }
            }

            public void WriteToFile()
            {
                StreamWriter writer = new StreamWriter(UninstallListFile);
                foreach (UninstallListItem item in MockWindowsInstallSoftwareInfoUtils.uninstallList)
                {
                    writer.WriteLine(item.ToString());
                }

                writer.Close();
            }
        }

        internal class UninstallListItem
        {
            public string SubKeyName { get; set; }
            public string DisplayName { get; set; }
            public string DisplayVersion { get; set; }
            public int LanguageValue { get; set; }


            public UninstallListItem()
            {
            }

            /// <summary>
            /// Parses the format ToString writes. Surrounding spaces and quotes are trimmed, so a
            /// trailing space left by echo does no harm, and the fields are then split on ';'.
            /// Fewer than four fields throw IndexOutOfRangeException, and a non-numeric fourth
            /// field throws FormatException.
            /// </summary>
            public UninstallListItem(string s)
            {
                var strings = s.Trim().Trim(new char[] {'"'}).Split(new char[] {';'});

                SubKeyName = strings[0];
                DisplayName = strings[1];
                DisplayVersion = strings[2];
                LanguageValue = Int32.Parse(strings[3]);
            }

            /// <summary>
            /// Writes the fields in parse order, e.g. "P;Name;1.1.1000.1;1033" including the
            /// quotes.
            /// </summary>
            override
            public string ToString()
            {
                return '"' + SubKeyName + ';' +
                       DisplayName + ';' +
                       DisplayVersion + ';' +
                       LanguageValue.ToString() + '"';
            }

        }


        /// <summary>
        /// Reloads the file and decides on the first entry whose display name belongs to the
        /// software. It returns UpToDate when that entry's version equals the recommended version,
        /// otherwise OutOfDate, also when parsing or comparing throws. It returns NotInstalled only
        /// if no entry matches.
        /// </summary>
        internal static InstallationStateResult IsInstalled(Tobii.Cx.Popup.Server.Data.DomainModel.Software software)
		{
            uninstallList.ReadFromFile();

            foreach(var item in uninstallList)
            {
                if (software.AllNames.Contains(item.DisplayName))
                {
                    try
                    {
                        var v = new Tobii.Cx.Popup.Server.Data.DomainModel.Version()
                                        {
                                            	FullVersion = new System.Version(item.DisplayVersion)
                                        };
                        if (software.RecommendedVersion.Equals(v))
                        {
                            return InstallationStateResult.UpToDate;
                        }
                    }
                    catch
                    {
                    }
                    return InstallationStateResult.OutOfDate;
                }
            }
		    return InstallationStateResult.NotInstalled;
        }
    }
}
