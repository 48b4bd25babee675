/*
 * Converts a display area between a Parallelogram3 of three corners and a text form such as "UL:
 * [x, y, z] UR: [x, y, z] LL: [x, y, z]". Writing uses two decimals in the invariant culture,
 * which is the form the parser splits apart.
 */
using System.Globalization;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.TrackingDevice.Utility
{
    public class ParallelogramHelper
    {
        public Parallelogram3 DisplayAreaStringToParallelogram(string data)
        {
            // Splitting on ']' yields one piece per corner. Any text after the last bracket, even
            // a space, makes a fourth piece, and a count other than three returns null.
            var dataSplit = data.Split(new[] { ']' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (dataSplit.Length != 3)
                return null;

            var ul = parseDisplayAreaPointString(dataSplit[0], "UL");
            var ur = parseDisplayAreaPointString(dataSplit[1], "UR");
            var ll = parseDisplayAreaPointString(dataSplit[2], "LL");

            return new Parallelogram3(ul, ur, ll);
        }

        public string ParallelogramToDisplayAreaString(Parallelogram3 para)
        {
            return CreatePointString("UL", para.TopLeft) + " " + CreatePointString("UR", para.TopRight) + " " + CreatePointString("LL", para.BottomLeft);
        }

        private Vector3 parseDisplayAreaPointString(string data, string id)
        {
            // For "UL: [1.00, -2.50, 3.00" the separators leave UL, 1.00, -2.50 and 3.00.
            var dataSplit = data.Split(": [,".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

            // A wrong label or a bad number gives a default Vector3 for that corner rather than
            // failing the whole parse.
            if (dataSplit.Length != 4 || dataSplit[0] != id)
                return new Vector3();

            // AllowDecimalPoint with AllowLeadingSign accepts negative values, so corners
            // with a minus sign parse as written.
            if (double.TryParse(dataSplit[1], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var x) &&
                double.TryParse(dataSplit[2], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var y) &&
                double.TryParse(dataSplit[3], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var z))
            {
                return new Vector3(x, y, z);
            }

            return new Vector3();
        }

        private string CreatePointString(string id, Vector3 point)
        {
            return id + ": "
                + "["
                + point.X.ToString("0.00", CultureInfo.InvariantCulture) + ", "
                + point.Y.ToString("0.00", CultureInfo.InvariantCulture) + ", "
                + point.Z.ToString("0.00", CultureInfo.InvariantCulture)
                + "]";
        }
    }
}
