namespace Briteza.Bundle.Models.Configuration
{
    public static class Constants
    {
        /// <summary>
        /// The bundle's version, which names its resources folder and its logs archive.
        /// </summary>
        public static string BundleId { get; } = typeof(Constants).Assembly.GetName().Version.ToString();

        /// <summary>
        /// The installed application, which also runs calibration and display setup.
        /// </summary>
        public const string SmorgasbordExecutableName = "Smorgasbord.exe";
    }
}
