using System;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Registry;
using Xunit;

namespace Tobii.Tech.NETCommon.Registry.Tests
{
    public class RegistryTests
    {
        [Theory]
        [InlineData(RegistryView.Default)]
        [InlineData(RegistryView.Registry32)]
        public void WrittenValuesReadBackThroughTheChosenView(RegistryView view)
        {
            var subkey = @"SOFTWARE\TobiiRegistryTests" + Guid.NewGuid().ToString("N");
            var helper = new RegistryHelper();
            helper.SetBaseKey(RegistryHive.CurrentUser, view);
            helper.Subkey = subkey;
            try
            {
                Assert.Null(helper.ReadKey("Name"));
                Assert.True(helper.WriteKey("Name", "value"));
                Assert.True(helper.WriteKey("Count", 42));
                Assert.True(helper.WriteKey("Data", new byte[] { 1, 2, 3 }));

                Assert.Equal("value", helper.ReadKey("Name"));
                Assert.Equal(42, helper.ReadKeyInt("Count"));
                Assert.Equal(new byte[] { 1, 2, 3 }, helper.ReadKeyBinary("Data"));
            }
            finally
            {
                helper.DeleteSubkeyTree();
                helper.Dispose();
            }
        }

        [Fact]
        public void EnsureSubkeysCreatesTheMissingKeysBelowTheSubkey()
        {
            var subkey = @"SOFTWARE\TobiiRegistryTests" + Guid.NewGuid().ToString("N");
            var helper = new RegistryHelper(RegistryHive.CurrentUser, subkey);
            try
            {
                Assert.True(helper.WriteKey("Name", "value"));
                Assert.False(helper.EnsureSubkeys(@"A\B", "C"));

                Assert.True(helper.HasSubKey(@"A\B\C"));
                Assert.True(helper.EnsureSubkeys(@"A\B", "C"));
            }
            finally
            {
                helper.DeleteSubkeyTree();
                helper.Dispose();
            }
        }

        [Fact]
        public void ReadAllStringKeysTakesOnlyStringsAndLetsTheOuterKeyWin()
        {
            var root = @"SOFTWARE\TobiiRegistryTests" + Guid.NewGuid().ToString("N");
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(root))
            using (var inner = key.CreateSubKey("Inner"))
            using (var other = key.CreateSubKey("Other"))
            {
                key.SetValue("Shared", "outer");
                key.SetValue("Number", 7);
                inner.SetValue("Shared", "inner");
                inner.SetValue("InnerOnly", "x");
                other.SetValue("OtherOnly", "y");
            }

            try
            {
                using (var helper = new RegistryHelper(RegistryHive.CurrentUser))
                {
                    var all = helper.ReadAllStringKeys(root);
                    Assert.Equal("outer", all["Shared"]);
                    Assert.Equal("x", all["InnerOnly"]);
                    Assert.Equal("y", all["OtherOnly"]);
                    Assert.False(all.ContainsKey("Number"));

                    // Mono keeps subkey names in lower case, so the filter avoids the first letter.
                    var filtered = helper.ReadAllStringKeys(root, "nner");
                    Assert.Equal("x", filtered["InnerOnly"]);
                    Assert.False(filtered.ContainsKey("OtherOnly"));
                    Assert.Empty(helper.ReadAllStringKeys(root + @"\Missing"));
                }
            }
            finally
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(root, false);
            }
        }

        [Fact]
        public void PerUserBooleanSettingsRoundTripThroughThe32BitView()
        {
            var setting = "RegistryTests" + Guid.NewGuid().ToString("N");
            var helper = new PerUserSettingsHelper();
            try
            {
                Assert.Null(helper.GetPerUserBooleanSetting(setting));
                helper.SetPerUserBooleanSetting(setting, true);
                Assert.True(helper.GetPerUserBooleanSetting(setting));
                helper.SetPerUserBooleanSetting(setting, false);
                Assert.False(helper.GetPerUserBooleanSetting(setting));
            }
            finally
            {
                using (var key = RegistryHive32Helper.OpenSubKey(RegistryKeys.LocalMachinePerUserSettingsRoot, true))
                {
                    key?.DeleteValue(setting, false);
                }
            }
        }
    }
}
