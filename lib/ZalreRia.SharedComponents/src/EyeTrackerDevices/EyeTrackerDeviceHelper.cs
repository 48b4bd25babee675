namespace ZalreRia.SharedComponents.EyeTrackerDevices
{
    using System.Linq;
    using Standard;

    /// <summary>
    /// The eye trackers the licence conditions name. Their serial-number formats are not known
    /// here, so they are recognised by model name.
    /// </summary>
    public static class EyeTrackerDeviceHelper
    {
        public static readonly IEyeTrackerIdentifier EyeMobilePlus = new EyeTrackerIdentifier("EyeMobile Plus");

        public static readonly IEyeTrackerIdentifier PCEye5 = new EyeTrackerIdentifier("PCEye 5");

        private static readonly IEyeTrackerIdentifier[] Known = { EyeMobilePlus, PCEye5 };

        /// <summary>
        /// The known tracker with <paramref name="serialNumber"/>, or null.
        /// </summary>
        public static IEyeTrackerIdentifier GetEyeTrackerIdentifierBySerialNumber(string serialNumber)
        {
            return Known.FirstOrDefault(identifier => identifier.IsSerialNumber(serialNumber));
        }

        /// <summary>
        /// The known tracker reporting <paramref name="model"/>, or null.
        /// </summary>
        public static IEyeTrackerIdentifier GetEyeTrackerIdentifierByModel(string model)
        {
            return Known.FirstOrDefault(identifier => identifier.IsModel(model));
        }
    }
}
