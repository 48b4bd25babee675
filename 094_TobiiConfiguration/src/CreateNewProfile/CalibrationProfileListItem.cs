/*
 * Holds one calibration profile for display, splitting a stored full name such as "Work-Glasses"
 * into the name "Work" and a CorrectiveLens value. The constructor does the split once through
 * NameAndCorrectiveLens, and later changes to FullName do not re-parse Name or CorrectiveLens.
 * FullName and Name raise change notifications, while TrackedEye and CorrectiveLens do not.
 */
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.Common.Calibration;

namespace Tobii.Configuration.CreateNewProfile
{
    public class CalibrationProfileListItem : PropertyChangedBase
    {
        private string _name;
        private string _fullName;
        private const string NameAndLensDelimiter = "-";
        private const string Glasses = "Glasses";
        private const string ContactLenses = "Contact lenses";

        /// <summary>
        /// The default arguments give an empty FullName, so Name is empty and CorrectiveLens is
        /// None.
        /// </summary>
        public CalibrationProfileListItem(string fullName = "", TrackedEyes trackedEye = TrackedEyes.None)
        {
            FullName = fullName;
            // friendly name and corrective lens
            Name = NameAndCorrectiveLens.ParseName(FullName);
            CorrectiveLens = NameAndCorrectiveLens.ParsCorrectiveLens(FullName);

            TrackedEye = trackedEye;
        }

        public string FullName
        {
            get => _fullName;
            set
            {
                // Notifies only on a real change, so assigning the same string twice raises no
                // event.
                if (_fullName != value)
                {
                    _fullName = value;
                    NotifyPropertyChanged(() => FullName);
                }
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged(() => Name);
                }
            }
        }

        public TrackedEyes TrackedEye { get; set; }
        public CorrectiveLens CorrectiveLens { get; set; }

        /// <summary>
        /// Computed from CorrectiveLens, and it raises no notification of its own.
        /// </summary>
        public bool HasCorrectiveLens => (this.CorrectiveLens != CorrectiveLens.None);

        /// <summary>
        /// Same parsing as NameAndCorrectiveLens, but the results are written through the
        /// properties. "MyGlasses" sets Glasses yet keeps Name "MyGlasses", because only the
        /// "-Glasses" form is removed.
        /// </summary>
        private void ParseNameAndCorrectiveLens()
        {
            if (string.IsNullOrEmpty(_fullName))
            {
                Name = string.Empty;
                CorrectiveLens = CorrectiveLens.None;
                return;
            }

            if (_fullName.Contains(Glasses))
            {
                CorrectiveLens = CorrectiveLens.Glasses;
                Name = _fullName.Replace(NameAndLensDelimiter + Glasses, string.Empty);
            }
            else if (_fullName.Contains(ContactLenses))
            {
                CorrectiveLens = CorrectiveLens.ContactLenses;
                Name = _fullName.Replace(NameAndLensDelimiter + ContactLenses, string.Empty);
            }
            else
            {
                CorrectiveLens = CorrectiveLens.None;
                Name = _fullName;
            }
        }
    }
}
