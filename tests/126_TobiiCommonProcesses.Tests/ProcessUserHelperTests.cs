using System;
using Microsoft.Win32;
using Xunit;

namespace Tobii.Tech.NETCommon.Processes.Tests
{
    public class ProcessUserHelperTests
    {
        [Fact]
        public void NoLocalAppDataIsFoundForAUserWhoseShellFoldersLackIt()
        {
            var sid = "S-1-5-21-" + Guid.NewGuid().ToString("N");
            using (var users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry32))
            {
                using (var shellFolders = users.CreateSubKey(sid + @"\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders"))
                {
                    shellFolders.SetValue("Desktop", "/home/user/Desktop");
                }
                users.CreateSubKey(sid + @"\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders").Dispose();
                try
                {
                    Assert.False(ProcessUserHelper.GetLocalAppDataFolder(out var localAppDataPath, sid));
                    Assert.Null(localAppDataPath);
                }
                finally
                {
                    users.DeleteSubKeyTree(sid);
                }
            }
        }
    }
}
