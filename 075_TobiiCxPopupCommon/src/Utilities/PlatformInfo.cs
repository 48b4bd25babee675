using Microsoft.Win32;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public enum PlatformInfoIdentity
    {
        DESKTOP_PC,
        I_SERIES,
        C_SERIES
    }

    /// <summary>
    /// The kind of device the program runs on, from the product type the device's maker wrote to
    /// the Tobii product information key (or the OEM information key); a computer without one is a
    /// desktop PC.
    /// </summary>
    public static class PlatformInfo
    {
        private const string ProductInfoKeyPath = @"SOFTWARE\Tobii\ProductInformation";
        private const string ProductInfoKeyPathLegacy = @"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation";
        private const string ProductTypeValueName = "ProductType";

        public static PlatformInfoIdentity Identity
        {
            get
            {
                switch (ReadProductType(ProductInfoKeyPath) ?? ReadProductType(ProductInfoKeyPathLegacy))
                {
                    case "I-Series":
                        return PlatformInfoIdentity.I_SERIES;
                    case "C-Series":
                        return PlatformInfoIdentity.C_SERIES;
                    default:
                        return PlatformInfoIdentity.DESKTOP_PC;
                }
            }
        }

        private static string ReadProductType(string keyPath)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                var productType = key?.GetValue(ProductTypeValueName) as string;
                return string.IsNullOrEmpty(productType) ? null : productType;
            }
        }
    }
}
