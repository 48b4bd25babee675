using System;
using System.IO;
using Xunit;

namespace Tobii.License.Helper.Tests
{
    public class LicenseHelperTests
    {
        // A product name of its own per run, so no key stored by another run is found.
        private readonly string[] _product = { "-productId", "7", "-productName", "Helper Test " + Guid.NewGuid().ToString("N"), "-version", "1.0" };

        private string Run(string input, params string[] args)
        {
            var output = new StringWriter();
            var allArgs = new string[_product.Length + args.Length];
            _product.CopyTo(allArgs, 0);
            args.CopyTo(allArgs, _product.Length);
            Assert.Equal(0, new Program(new StringReader(input), output).Run(allArgs));
            return output.ToString();
        }

        [Fact]
        public void ActivatingAKeyReportsTheRefusalAndStoresNothing()
        {
            var output = Run("p\nexit\n", "-a", "AAAA-BBBB-CCCC");

            Assert.Contains("Activation refused for license key 'AAAA-BBBB-CCCC'", output);
            Assert.Contains("License status: Invalid, activation key: AAAA-BBBB-CCCC - The license key is not valid!", output);
            // The "p" command afterwards finds no key.
            Assert.Contains("License status: None", output);
        }

        [Fact]
        public void PrintWithNothingStoredSaysSo()
        {
            var output = Run("", "-s", "-p");
            Assert.Equal("", output);

            output = Run("", "-p");
            Assert.Contains("No keys stored on this machine.", output);
            Assert.Contains("License status: None", output);
        }
    }
}
