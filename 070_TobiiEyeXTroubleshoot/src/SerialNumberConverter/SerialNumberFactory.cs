using System;
using System.Globalization;
using System.Linq;

namespace SerialNumberConverter
{
    /// <summary>
    /// An eye tracker serial number in the form EDID data keeps it: the unit number and the week and year of
    /// manufacture.
    /// </summary>
    public class SerialNumber
    {
        public SerialNumber(uint unitNumber, int week, int year)
        {
            UnitNumber = unitNumber;
            Week = week;
            Year = year;
        }

        public uint UnitNumber { get; }

        public int Week { get; }

        /// <summary>Two digits (2017 is 17).</summary>
        public int Year { get; }

        /// <summary>
        /// The six EDID serial bytes (offsets 12 to 17) in hex, each followed by a space: the unit number
        /// (little-endian), the week, and the year counted from 1990.
        /// </summary>
        public string GetHex()
        {
            var bytes = BitConverter.GetBytes(UnitNumber).Concat(new[] { (byte)Week, (byte)(Year + 2000 - 1990) });
            return string.Concat(bytes.Select(b => $"{b:X2} "));
        }
    }

    public static class SerialNumberFactory
    {
        /// <summary>
        /// Reads the last group of the serial number (after its last '-'): two digits of year, two of week, then the
        /// unit number, e.g. "IS4LA-1712000345" is unit 345 of week 12, 2017.
        /// </summary>
        public static SerialNumber CreateSerialNumber(string serialNumber)
        {
            var digits = serialNumber.Substring(serialNumber.LastIndexOf('-') + 1).Trim();
            if (digits.Length < 5 || !digits.All(char.IsDigit))
            {
                throw new FormatException($"Unexpected eye tracker serial number '{serialNumber}'");
            }

            return new SerialNumber(
                uint.Parse(digits.Substring(4), CultureInfo.InvariantCulture),
                int.Parse(digits.Substring(2, 2), CultureInfo.InvariantCulture),
                int.Parse(digits.Substring(0, 2), CultureInfo.InvariantCulture));
        }
    }
}
