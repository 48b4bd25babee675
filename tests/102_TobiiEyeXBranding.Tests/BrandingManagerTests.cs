using System;
using System.IO;
using System.Security;
using Tobii.EyeX.Branding.Framework;
using Xunit;

namespace Tobii.EyeX.Branding.Tests
{
    public class BrandingManagerTests
    {
        [Fact]
        public void RefusesABrandingPackageSignedWithAnotherKey()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tobii.EyeX.Branding.Test.dll"),
                    Path.Combine(folder, "Tobii.EyeX.Branding.Test.dlbp"));
                var manager = new BrandingManager(folder);

                var refusal = Assert.Throws<VerificationException>(() => manager.BrandingAssembly);
                Assert.Contains("public key", refusal.Message);
                Assert.Null(manager.BrandingAssembly);
                Assert.Null(manager.BrandingCodeName);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
