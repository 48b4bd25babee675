namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System;

    using TecEyeValidity = Tobii.QuavaRia.Client.EyeValidity;

    /// <summary>
    /// Extension methods for converting QUAVARIA eye validity values.
    /// </summary>
    internal static class EyeValidityExtensions
    {
        /// <summary>
        /// Converts a QUAVARIA eye validity value to the local representation.
        /// </summary>
        /// <param name="validity">
        /// The QUAVARIA eye validity.
        /// </param>
        /// <returns>
        /// The local eye validity.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// The validity has no local representation.
        /// </exception>
        public static EyeValidity ToLocalRepresentation(this TecEyeValidity validity)
        {
            // Maps one to one by name; any SDK value outside the five listed cases throws instead
            // of being guessed.
            switch (validity)
            {
                case TecEyeValidity.Validity0:
                    return EyeValidity.Validity0;
                case TecEyeValidity.Validity1:
                    return EyeValidity.Validity1;
                case TecEyeValidity.Validity2:
                    return EyeValidity.Validity2;
                case TecEyeValidity.Validity3:
                    return EyeValidity.Validity3;
                case TecEyeValidity.Validity4:
                    return EyeValidity.Validity4;
                default:
                    // Callers must expect this exception for validity values that have no local
                    // counterpart.
                    throw new ArgumentException("The EyeValidity cannot be mapped to a local representation.");
            }
        }
    }
}
