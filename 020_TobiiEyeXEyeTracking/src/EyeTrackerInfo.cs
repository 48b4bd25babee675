/*
 * Value type describing an eye tracker by model, serial number, versions and capability flags. It
 * compares by value across all its properties and converts to a property bag with fixed lowercase
 * keys.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using Common.PropertyBag;
    using Config;

    public struct EyeTrackerInfo : IEquatable<EyeTrackerInfo>, IPropertyBagConvertible
    {
        public string Generation { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public string FirmwareVersion { get; set; }

        public string EyeXControllerCoreVersion { get; set; }

        public bool IsXConfigWritable { get; set; }

        public bool IsPowerSaveCapable { get; set; }

        public bool IsWakeOnGazeCapable { get; set; }

        public string IntegrationType { get; set; }

        public string SubplatformType { get; set; }

        /// <summary>
        /// Null and boxed values of any other type are never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is EyeTrackerInfo && this == (EyeTrackerInfo)obj;
        }

        public bool Equals(EyeTrackerInfo that)
        {
            return this == that;
        }

        /// <summary>
        /// Hashes only the serial number and firmware version, which stays consistent with equality
        /// because equal values share them; a null string contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.SerialNumber?.GetHashCode() ?? 0) ^ (this.FirmwareVersion?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Compares all ten properties; string comparison is ordinal and treats two nulls as equal,
        /// so two default values are equal.
        /// </summary>
        public static bool operator ==(EyeTrackerInfo x, EyeTrackerInfo y)
        {
            return x.Generation == y.Generation &&
                x.ModelName == y.ModelName &&
                x.SerialNumber == y.SerialNumber &&
                x.FirmwareVersion == y.FirmwareVersion &&
                x.EyeXControllerCoreVersion == y.EyeXControllerCoreVersion &&
                x.IsXConfigWritable == y.IsXConfigWritable &&
                x.IsPowerSaveCapable == y.IsPowerSaveCapable &&
                x.IsWakeOnGazeCapable == y.IsWakeOnGazeCapable &&
                x.IntegrationType == y.IntegrationType &&
                x.SubplatformType == y.SubplatformType;
        }

        public static bool operator !=(EyeTrackerInfo x, EyeTrackerInfo y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Writes nine entries and turns null strings into empty strings; hasfixeddisplayarea is
        /// the inverse of IsXConfigWritable, and SubplatformType is not written.
        /// </summary>
        public IPropertyBag ConvertToPropertyBag()
        {
            return new PropertyBagBuilder()
                .Add("generation", this.Generation ?? string.Empty)
                .Add("modelname", this.ModelName ?? string.Empty)
                .Add("serialnumber", this.SerialNumber ?? string.Empty)
                .Add("firmwareversion", this.FirmwareVersion ?? string.Empty)
                .Add("tobiieyexcontrollercoreversion", this.EyeXControllerCoreVersion ?? string.Empty)
                .Add("hasfixeddisplayarea", !this.IsXConfigWritable)
                .Add("ispowersavecapable", this.IsPowerSaveCapable)
                .Add("iswakeongazecapable", this.IsWakeOnGazeCapable)
                .Add("integrationtype", this.IntegrationType ?? string.Empty)
                .Build();
        }
    }
}
