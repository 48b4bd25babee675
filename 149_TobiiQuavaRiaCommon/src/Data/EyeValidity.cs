namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// Represents the validity of an eye.
    /// </summary>
    public enum EyeValidity
    {
        /// <summary>
        /// Validity definiteness of the data is known.
        /// </summary>
        Validity_0,

        /// <summary>
        /// Validity definiteness of the data is known.
        /// </summary>
        Validity_1,

        /// <summary>
        /// Validity definiteness of the data is known.
        /// </summary>
        Validity_2,

        /// <summary>
        /// Validity definiteness of the data is known.
        /// </summary>
        Validity_3,

        /// <summary>
        /// Validity definiteness of the data is unknown
        /// </summary>
        Validity_4,
    }
}
