namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// Defines the types of shared client object data.
    /// </summary>
    public enum ClientObjectType
    {
        /// <summary>
        /// Says whether client object data describes a single region or a group.
        /// </summary>
        Region,
        Group
    }
}
