namespace ZalreRia.SharedComponents.Licensing
{
    using System;
    using Tobii.Licensing;

    /// <summary>
    /// The licence library's product definition of each licensed product.
    /// </summary>
    public static class LicenseBlobFactory
    {
        private const string Version = "1.0";

        public static LicenseBlob Create(QlmLicenseProduct product)
        {
            return new LicenseBlob((int)product, ProductName(product), null, null, null, Version, null, true, StorageStrategy.QlmRegistry);
        }

        private static string ProductName(QlmLicenseProduct product)
        {
            switch (product)
            {
                case QlmLicenseProduct.TobiiGazeViewer:
                    return "Tobii Gaze Viewer";
                case QlmLicenseProduct.GazeViewerApp:
                    return "Gaze Viewer";
                case QlmLicenseProduct.WindowsControl:
                    return "Windows Control";
                default:
                    throw new ArgumentOutOfRangeException("product", product, null);
            }
        }
    }
}
