namespace Tobii.QuavaRia.Common.SingleInstanceApplication
{
    /// <summary>
    /// Fixed GUID-format identifiers, one per application; as consts they are copied into
    /// referencing assemblies at compile time.
    /// </summary>
    public static class UniqueId
    {
        public const string EyeControlServer  = "ED6DD935-3E71-42B6-B28C-D67ED989ED28";
        public const string EyeControlOptions = "82F44B73-7D7A-4F78-9794-241447882456";
    }
}
