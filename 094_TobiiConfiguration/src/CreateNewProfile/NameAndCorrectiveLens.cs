/*
 * Splits a profile full name into a display name and a corrective lens kind by looking for the
 * lens words inside it. Both parsers test the same words in the same order, so their results
 * agree.
 */
using System;
using Tobii.Configuration.Common.Calibration;

namespace Tobii.Configuration.CreateNewProfile
{
    public static class NameAndCorrectiveLens
    {
        private const string NameAndLensDelimiter = "-";
        private const string Glasses = "Glasses";
        private const string ContactLenses = "Contact lenses";

        public static CorrectiveLens ParsCorrectiveLens(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return CorrectiveLens.None;
            }

            // Glasses is tested first, so a name containing both words reports Glasses. The match
            // is case-sensitive, so "glasses" gives None.
            if (fullName.Contains(Glasses))
            {
                return CorrectiveLens.Glasses;
            }
            else if (fullName.Contains(ContactLenses))
            {
                return CorrectiveLens.ContactLenses;
            }
            else
            {
                return CorrectiveLens.None;
            }
        }
        public static string ParseName(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return string.Empty;
            }

            if (fullName.Contains(Glasses))
            {
                // Removes every "-Glasses" occurrence: "Home-Glasses" gives "Home", but "Home
                // Glasses" stays unchanged.
                return fullName.Replace(NameAndLensDelimiter + Glasses, string.Empty);
            }
            else if (fullName.Contains(ContactLenses))
            {
                return fullName.Replace(NameAndLensDelimiter + ContactLenses, string.Empty);
            }
            else
            {
                return fullName;
            }
        }

    }
}
