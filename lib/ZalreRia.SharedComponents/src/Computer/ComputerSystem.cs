namespace ZalreRia.SharedComponents.Computer
{
    /// <summary>
    /// Kinds of computer a licence condition can name.
    /// </summary>
    public enum ComputerSystem
    {
        /// <summary>
        /// A portable computer (WMI reports a mobile system type).
        /// </summary>
        Laptop,

        /// <summary>
        /// A computer made by Tobii (WMI manufacturer).
        /// </summary>
        OemTobii,

        /// <summary>
        /// The TableBook 105C model (WMI model).
        /// </summary>
        TableBook105C
    }
}
