/*
 * Describes one eye tracker: identity strings, the near and far limits of its tracking box, and
 * whether it is fixed to the screen. The identity and limit properties have private setters, so
 * after construction only DynamicMinDistance can change, and its getter clamps the stored value to
 * the limits.
 */
using System;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Data
{
    [Serializable]
    [DataContract(Namespace = "")]
    public sealed class EyeTrackerInfo
    {
        /// <summary>
        /// Unclamped stored value; no constructor sets it, so it starts at 0 and the getter reports
        /// the near limit until a value is assigned.
        /// </summary>
        private double _dynamicMinDistance;

        [DataMember]
        public string SerialNumber { get; private set; }

        [DataMember]
        public string FriendlyName { get; private set; }

        [DataMember]
        public string ProductName { get; private set; }

        [DataMember]
        public string FirmwareVersion { get; private set; }

        [DataMember]
        public double DistanceToNearLimitOfBox { get; private set; }

        [DataMember]
        public double DistanceToFarLimitOfBox { get; private set; }

        [DataMember]
        public bool IsFixedToScreen { get; private set; }

        [DataMember]
        public double DynamicMinDistance
        {
            get
            {
                // Example with limits 400 and 800: stored 900 reads as 800, stored 300 reads as
                // 400, stored 600 reads as 600. The far check runs first, so it wins if near
                // exceeds far. Serialization reads this getter, so the clamped value is what gets
                // written.
                if (_dynamicMinDistance > DistanceToFarLimitOfBox)
                {
                    return DistanceToFarLimitOfBox;
                }

                if (_dynamicMinDistance < DistanceToNearLimitOfBox)
                {
                    return DistanceToNearLimitOfBox;
                }

                return _dynamicMinDistance;
            }

            set
            {
                _dynamicMinDistance = value;
            }
        }

        public EyeTrackerInfo()
            : this(string.Empty, string.Empty, string.Empty, string.Empty, 400, 800, false)
        {
        }

        public EyeTrackerInfo(string serialNumber)
            : this(serialNumber, string.Empty, string.Empty, string.Empty, 400, 800, false)
        {
        }

        public EyeTrackerInfo(string serialNumber, string friendlyName, string productName, string firmwareVersion,
            double distanceToNearLimitOfBox, double distanceToFarLimitOfBox, bool isFixedToScreen)
        {
            SerialNumber = serialNumber;
            FriendlyName = friendlyName;
            ProductName = productName;
            FirmwareVersion = firmwareVersion;
            DistanceToNearLimitOfBox = distanceToNearLimitOfBox;
            DistanceToFarLimitOfBox = distanceToFarLimitOfBox;
            IsFixedToScreen = isFixedToScreen;
        }
    }
}
