using System.Diagnostics.CodeAnalysis;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.Configuration.Common.Calibration;

namespace Tobii.EyeX.Interaction.Core
{
    /// <summary>
    ///   A user profile set for a calibration of a specific user.
    /// </summary>
    public struct CalibrationProfile
    {
        /// <summary>
        ///   Instantiates a new profile.
        /// </summary>
        /// <param name="name"> The name of the profile </param>
        public CalibrationProfile(string name, CorrectiveLens correctiveLens)
            : this()
        {
            Name = name;
            CorrectiveLens = correctiveLens;
        }

        /// <summary>
        ///   Gets the profile name to be shown in the Tobii EyeX Dashboard.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Not my rule.")]
        public string LocalizedFullName
        {
            get
            {
                // Only the no-lens case swaps a guest name for the localized guest heading; lens
                // cases keep the stored name and append a lens label.
                switch (CorrectiveLens)
                {
                    case CorrectiveLens.ContactLenses:
                        return Name + " " + LanguageResources.General_Status_ContactLenses;
                    case CorrectiveLens.Glasses:
                        return Name + " " + LanguageResources.General_Status_Glasses;                        
                    default:
                        if (CalibrationProfileParser.IsGuest(Name))
                        {
                            // This getter writes Name, so on a copy of the struct the swap is kept
                            // in that copy only, and later reads of Name there return the
                            // localized heading.
                            Name = LanguageResources.ProfileView_PrimaryHeading_Guest;
                        }
                        return Name;
                }
            }
        }

        /// <summary>
        ///   Gets the name of the user.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets type of lens that was worn during the calibration of the profile.
        /// </summary>
        public CorrectiveLens CorrectiveLens { get; private set; }
    }
}
