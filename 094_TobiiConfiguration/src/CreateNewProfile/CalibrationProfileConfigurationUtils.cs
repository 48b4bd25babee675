/*
 * Checks and normalizes user-typed calibration profile names. ValidateUserProfileName returns the
 * characters that are not allowed, so an empty result means the name passes. CreateProfileName
 * trims a name into the form used when comparing it with existing profiles.
 */
using System.Text;
using System.Linq;

namespace Tobii.Configuration.CreateNewProfile
{
    public static class CalibrationProfileConfigurationUtils
    {
        private static int MaxLengthProfileName = 255;

        /// <summary>
        /// Check that they don't contain special characters
        /// </summary>
        private static readonly char[] ValidSpecialCharacters =
        {
           ' ', '(', ')', '-'                           
        };
        /// <summary>
        /// Returns the offending characters rather than a cleaned name: "Home#1!" gives "#!", and
        /// null or empty input gives "".
        /// </summary>
        public static string ValidateUserProfileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }

            // A name over 255 characters is returned whole, so the result is non-empty and the
            // name fails validation.
            if (name.Length > MaxLengthProfileName)
            {
                return name;
            }

            var validatedProfileName = new StringBuilder();

            foreach (char letter in name)
            {
                if (!char.IsLetter(letter) && 
                    !char.IsNumber(letter) &&
                    !ValidSpecialCharacters.Contains(letter))
                {
                    validatedProfileName.Append(letter);
                }
            }

            return validatedProfileName.ToString();

        }

        /// <summary>
        /// Whitespace-only input gives an empty string; otherwise surrounding whitespace is
        /// removed, so " Home " becomes "Home".
        /// </summary>
        public static string CreateProfileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }
            return name.Trim();
        }
    }
}
