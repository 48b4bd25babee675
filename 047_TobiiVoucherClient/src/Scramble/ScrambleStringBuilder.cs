/*
 * Encodes a VoucherRequest and a shared seed into one string: a header followed by a packet, both
 * written into a single reusable StringBuilder field. The header is a layout digit followed by the
 * six input lengths as two-digit numbers, in that layout's order. The packet is a mode digit
 * followed by the characters of all six inputs, interleaved column by column; depending on the
 * mode, some inputs are read forwards and some backwards. The public entry point clears the
 * builder and picks both layouts at random. GenerateHeader and GeneratePacket then append in that
 * order, so the header always precedes the packet.
 */
using System;
using System.Globalization;
using System.Text;

namespace Tobii.Voucher.Client.Scramble
{
    public class ScrambleStringBuilder : IScrambleStringBuilder
    {
        /// <summary>
        /// Every method of the instance shares this builder. The algorithm methods only append, and
        /// only the four-argument GetScrambledString clears it. Calls on one instance must not
        /// overlap, and calling an algorithm method directly appends to whatever an earlier call
        /// left.
        /// </summary>
        readonly StringBuilder _builder;

        public ScrambleStringBuilder()
        {
            _builder = new StringBuilder();
        }

        /// <summary>
        /// Chooses a header layout and a packet mode with a new Random, then delegates to the
        /// overload below. Repeated calls for the same request can therefore give different
        /// strings, and the leading digit of the header and of the packet record which were chosen.
        /// </summary>
        public string GetScrambledString(VoucherRequest voucherRequest, string sharedSeed)
        {
            var random = new Random();
            // The upper bound passed to Next is the count of enum names, and the drawn int is cast
            // straight to the enum. The drawn numbers only map onto members while the enums stay
            // numbered from 1 without gaps.
            var voucherHeaderAlgorithm = (VoucherHeaderAlgorithmV2)random.Next(1, Enum.GetNames(typeof (VoucherHeaderAlgorithmV2)).Length);
            var voucherPackageAlgorithm = (VoucherPackageAlgorithm)random.Next(1, Enum.GetNames(typeof(VoucherPackageAlgorithm)).Length);

            return GetScrambledString(voucherRequest, sharedSeed, voucherHeaderAlgorithm, voucherPackageAlgorithm);
        }

        /// <summary>
        /// Deterministic overload: the same request, seed and algorithm pair always yields the same
        /// string, so call this one when a fixed output is needed.
        /// </summary>
        public string GetScrambledString(VoucherRequest voucherRequest,
            string sharedSeed, VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm,
            VoucherPackageAlgorithm voucherPackageAlgorithm)
        {
            // Clearing first keeps the output of an earlier call on this instance out of the
            // result.
            _builder.Clear();
            // The strings returned by the two Generate calls are ignored; the result is read from
            // the builder once both have appended, header first.
            GenerateHeader(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
            GeneratePacket(voucherPackageAlgorithm, voucherRequest, sharedSeed);
            return _builder.ToString();
        }

        /// <summary>
        /// Dispatches on the layout to the method that appends that layout's header, and returns
        /// the builder's whole current content, not just the header.
        /// </summary>
        public string GenerateHeader(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm,
            VoucherRequest voucherRequest, string sharedSeed)
        {
            switch (voucherHeaderAlgorithm)
            {
                case VoucherHeaderAlgorithmV2.ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform_Secret:
                    return ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform_SecretAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.ManufacturerServiceTag_PlatformSubPlatform_Secret_ETSerialNumber:
                    return ManufacturerServiceTag_PlatformSubPlatform_Secret_ETSerialNumberAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.ETSerialNumber_ManufacturerServiceTag_Secret_PlatformSubPlatform:
                    return ETSerialNumber_ManufacturerServiceTag_Secret_PlatformSubPlatformAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.ETSerialNumber_PlatformSubPlatform_ManufacturerServiceTag_Secret:
                    return ETSerialNumber_PlatformSubPlatform_ManufacturerServiceTag_SecretAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.Secret_ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform:
                    return Secret_ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatformAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.Secret_ETSerialNumber_ManufacturerServiceTag_PlatformSubPlatform:
                    return Secret_ETSerialNumber_ManufacturerServiceTag_PlatformSubPlatformAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.PlatformSubPlatform_ManufacturerServiceTag_ETSerialNumber_Secret:
                    return PlatformSubPlatform_ManufacturerServiceTag_ETSerialNumber_SecretAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.PlatformSubPlatform_ETSerialNumber_Secret_ManufacturerServiceTag:
                    return PlatformSubPlatform_ETSerialNumber_Secret_ManufacturerServiceTagAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.ManufacturerServiceTag_Secret_ETSerialNumber_PlatformSubPlatform:
                    return ManufacturerServiceTag_Secret_ETSerialNumber_PlatformSubPlatformAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                default:
                    // Any value outside 1 to 9, such as 0 or 10 cast to the enum, lands here and
                    // throws.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Dispatches on the packet mode the same way; the chosen method appends its packet and
        /// returns the builder's whole content.
        /// </summary>
        public string GeneratePacket(VoucherPackageAlgorithm voucherPackageAlgorithm,
            VoucherRequest voucherRequest, string sharedSeed)
        {
            switch (voucherPackageAlgorithm)
            {
                case VoucherPackageAlgorithm.StraightForward:
                    return StraightForwardAlgorithm(voucherPackageAlgorithm, voucherRequest, sharedSeed);
                case VoucherPackageAlgorithm.Reverse:
                    return ReverseAlgorithm(voucherPackageAlgorithm, voucherRequest, sharedSeed);
                case VoucherPackageAlgorithm.StraightReverse:
                    return StraightReverseAlgorithm(voucherPackageAlgorithm, voucherRequest, sharedSeed);
                case VoucherPackageAlgorithm.ReverseStraight:
                    return ReverseStraightAlgorithm(voucherPackageAlgorithm, voucherRequest, sharedSeed);
                default:
                    // Values outside 1 to 4 throw here.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Each header method appends the layout number, then the six lengths as two-digit fields
        /// in the order its name gives, with Secret standing for the shared seed. With Manufacturer
        /// 4, ServiceTag 7, ETSerialNumber 10, Platform 3, SubPlatform 2 and a seed of 8
        /// characters, this layout writes 1, 04, 07, 10, 03, 02, 08, giving 1040710030208. A null
        /// field or seed throws NullReferenceException when its Length is read.
        /// </summary>
        public string ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform_SecretAlgorithm(
            VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            // The layout number is appended with default int formatting, which is one digit for
            // values 1 to 9, so the lengths start at the second character.
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            return _builder.ToString();
        }

        /// <summary>
        /// Order: Manufacturer, ServiceTag, Platform, SubPlatform, seed, ETSerialNumber; the
        /// example lengths give 2040703020810.
        /// </summary>
        public string ManufacturerServiceTag_PlatformSubPlatform_Secret_ETSerialNumberAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            return _builder.ToString();
        }

        /// <summary>
        /// Order: ETSerialNumber, Manufacturer, ServiceTag, seed, Platform, SubPlatform; the
        /// example lengths give 3100407080302.
        /// </summary>
        public string ETSerialNumber_ManufacturerServiceTag_Secret_PlatformSubPlatformAlgorithm(
            VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            return _builder.ToString();
        }

        /// <summary>
        /// Order: ETSerialNumber, Platform, SubPlatform, Manufacturer, ServiceTag, seed; the
        /// example lengths give 4100302040708.
        /// </summary>
        public string ETSerialNumber_PlatformSubPlatform_ManufacturerServiceTag_SecretAlgorithm(
            VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            return _builder.ToString();
        }

        /// <summary>
        /// Order: seed, Manufacturer, ServiceTag, ETSerialNumber, Platform, SubPlatform; the
        /// example lengths give 5080407100302.
        /// </summary>
        public string Secret_ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatformAlgorithm(
            VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            return _builder.ToString();
        }

        /// <summary>
        /// Order: seed, ETSerialNumber, Manufacturer, ServiceTag, Platform, SubPlatform; the
        /// example lengths give 6081004070302.
        /// </summary>
        public string Secret_ETSerialNumber_ManufacturerServiceTag_PlatformSubPlatformAlgorithm(
            VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            return _builder.ToString();
        }

        /// <summary>
        /// Order: Platform, SubPlatform, Manufacturer, ServiceTag, ETSerialNumber, seed; the
        /// example lengths give 7030204071008.
        /// </summary>
        public string PlatformSubPlatform_ManufacturerServiceTag_ETSerialNumber_SecretAlgorithm(
            VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            return _builder.ToString();
        }

        /// <summary>
        /// Order: Platform, SubPlatform, ETSerialNumber, seed, Manufacturer, ServiceTag; the
        /// example lengths give 8030210080407.
        /// </summary>
        public string PlatformSubPlatform_ETSerialNumber_Secret_ManufacturerServiceTagAlgorithm(
            VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            return _builder.ToString();
        }

        /// <summary>
        /// Order: Manufacturer, ServiceTag, seed, ETSerialNumber, Platform, SubPlatform; the
        /// example lengths give 9040708100302.
        /// </summary>
        public string ManufacturerServiceTag_Secret_ETSerialNumber_PlatformSubPlatformAlgorithm(
            VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            return _builder.ToString();
        }

        /// <summary>
        /// Interleaves the six strings column by column. For each index i from 0 up to the longest
        /// length, it appends character i of Manufacturer, ETSerialNumber, ServiceTag, Platform,
        /// SubPlatform and seed in that fixed order, skipping any string already exhausted. With
        /// Manufacturer ab, ETSerialNumber xyz, ServiceTag 1, Platform P, an empty SubPlatform and
        /// seed kk, the columns are ax1Pk, byk and z, giving 1ax1Pkbykz. Because the header records
        /// every length, the columns can be split apart again.
        /// </summary>
        public string StraightForwardAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            // The mode number is appended first, so the packet begins with its mode digit directly
            // after the header.
            _builder.Append((int)voucherPackageAlgorithm);

            // The loop bound is the longest of the six lengths; if all six are empty the loop
            // never runs and the packet is only the mode digit.
            var max = Max(voucherRequest.ETSerialNumber.Length,
                voucherRequest.ServiceTag.Length,
                voucherRequest.Manufacturer.Length,
                voucherRequest.Platform.Length,
                voucherRequest.SubPlatform.Length,
                sharedSeed.Length);

            for (int i = 0; i < max; i++)
            {
                // Each guard skips exhausted strings and keeps the index in range. The order of
                // these six checks sets the order within a column, and the other modes use the
                // same order.
                if (i < voucherRequest.Manufacturer.Length)
                {
                    _builder.Append(voucherRequest.Manufacturer[i]);
                }
                if (i < voucherRequest.ETSerialNumber.Length)
                {
                    _builder.Append(voucherRequest.ETSerialNumber[i]);
                }
                if (i < voucherRequest.ServiceTag.Length)
                {
                    _builder.Append(voucherRequest.ServiceTag[i]);
                }
                if (i < voucherRequest.Platform.Length)
                {
                    _builder.Append(voucherRequest.Platform[i]);
                }
                if (i < voucherRequest.SubPlatform.Length)
                {
                    _builder.Append(voucherRequest.SubPlatform[i]);
                }
                if (i < sharedSeed.Length)
                {
                    _builder.Append(sharedSeed[i]);
                }
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Walks the same columns from the last index down to 0, reading every string forwards at
        /// index i, so shorter strings still line up at their start rather than their end. The
        /// StraightForwardAlgorithm example gives 2zbykax1Pk, from the columns z, byk and ax1Pk.
        /// </summary>
        public string ReverseAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherPackageAlgorithm);

            var max = Max(voucherRequest.ETSerialNumber.Length,
                voucherRequest.ServiceTag.Length,
                voucherRequest.Manufacturer.Length,
                voucherRequest.Platform.Length,
                voucherRequest.SubPlatform.Length,
                sharedSeed.Length);

            // Starting at max - 1 keeps the first index valid; with max 0 the body never runs.
            for (int i = (max - 1); i >= 0; i--)
            {
                if (i < voucherRequest.Manufacturer.Length)
                {
                    _builder.Append(voucherRequest.Manufacturer[i]);
                }
                if (i < voucherRequest.ETSerialNumber.Length)
                {
                    _builder.Append(voucherRequest.ETSerialNumber[i]);
                }
                if (i < voucherRequest.ServiceTag.Length)
                {
                    _builder.Append(voucherRequest.ServiceTag[i]);
                }
                if (i < voucherRequest.Platform.Length)
                {
                    _builder.Append(voucherRequest.Platform[i]);
                }
                if (i < voucherRequest.SubPlatform.Length)
                {
                    _builder.Append(voucherRequest.SubPlatform[i]);
                }
                if (i < sharedSeed.Length)
                {
                    _builder.Append(sharedSeed[i]);
                }
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Walks the columns upwards like StraightForwardAlgorithm, but reads ETSerialNumber,
        /// Platform and seed from their ends, at index Length - 1 - i. The same example gives the
        /// columns az1Pk, byk and x, so the result is 3az1Pkbykx.
        /// </summary>
        public string StraightReverseAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherPackageAlgorithm);

            var max = Max(voucherRequest.ETSerialNumber.Length,
                voucherRequest.ServiceTag.Length,
                voucherRequest.Manufacturer.Length,
                voucherRequest.Platform.Length,
                voucherRequest.SubPlatform.Length,
                sharedSeed.Length);

            for (int i = 0; i < max; i++)
            {
                if (i < voucherRequest.Manufacturer.Length)
                {
                    _builder.Append(voucherRequest.Manufacturer[i]);
                }
                if (i < voucherRequest.ETSerialNumber.Length)
                {
                    // The guard i < Length also keeps Length - 1 - i at 0 or above, so each
                    // mirrored read stays in range.
                    _builder.Append(voucherRequest.ETSerialNumber[voucherRequest.ETSerialNumber.Length - 1 - i]);
                }
                if (i < voucherRequest.ServiceTag.Length)
                {
                    _builder.Append(voucherRequest.ServiceTag[i]);
                }
                if (i < voucherRequest.Platform.Length)
                {
                    _builder.Append(voucherRequest.Platform[voucherRequest.Platform.Length - 1 - i]);
                }
                if (i < voucherRequest.SubPlatform.Length)
                {
                    _builder.Append(voucherRequest.SubPlatform[i]);
                }
                if (i < sharedSeed.Length)
                {
                    _builder.Append(sharedSeed[sharedSeed.Length - 1 - i]);
                }
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Mirror of StraightReverseAlgorithm: Manufacturer, ServiceTag and SubPlatform are read
        /// from their ends, while ETSerialNumber, Platform and seed are read forwards. The same
        /// example gives the columns bx1Pk, ayk and z, so the result is 4bx1Pkaykz.
        /// </summary>
        public string ReverseStraightAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherPackageAlgorithm);

            var max = Max(voucherRequest.ETSerialNumber.Length,
                voucherRequest.ServiceTag.Length,
                voucherRequest.Manufacturer.Length,
                voucherRequest.Platform.Length,
                voucherRequest.SubPlatform.Length,
                sharedSeed.Length);

            for (int i = 0; i < max; i++)
            {
                if (i < voucherRequest.Manufacturer.Length)
                {
                    _builder.Append(voucherRequest.Manufacturer[voucherRequest.Manufacturer.Length - 1 - i]);
                }
                if (i < voucherRequest.ETSerialNumber.Length)
                {
                    _builder.Append(voucherRequest.ETSerialNumber[i]);
                }
                if (i < voucherRequest.ServiceTag.Length)
                {
                    _builder.Append(voucherRequest.ServiceTag[voucherRequest.ServiceTag.Length - 1 - i]);
                }
                if (i < voucherRequest.Platform.Length)
                {
                    _builder.Append(voucherRequest.Platform[i]);
                }
                if (i < voucherRequest.SubPlatform.Length)
                {
                    _builder.Append(voucherRequest.SubPlatform[voucherRequest.SubPlatform.Length - 1 - i]);
                }
                if (i < sharedSeed.Length)
                {
                    _builder.Append(sharedSeed[i]);
                }
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Pads to at least two digits with the custom format 00, using invariant digits. For
        /// example, 7 gives 07 and 0 gives 00, but 123 gives 123, which makes the header one
        /// character longer.
        /// </summary>
        private string ConvertIntToString(int i)
        {
            return i.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Nests Math.Max so the result is the largest of the six lengths, which is the column
        /// count for every packet mode.
        /// </summary>
        private static int Max(int u, int v, int w, int x, int y, int z)
        {
            return (Math.Max(u, Math.Max(v, Math.Max(w, Math.Max(x, Math.Max(y, z))))));
        }
    }
}
