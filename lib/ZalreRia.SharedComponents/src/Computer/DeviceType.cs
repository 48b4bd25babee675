namespace ZalreRia.SharedComponents.Computer
{
    /// <summary>
    /// Tobii-made devices a licence condition can name.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// The I-Series "Satellite" (a Tobii computer whose WMI model names it).
        /// </summary>
        Satellite
    }
}
