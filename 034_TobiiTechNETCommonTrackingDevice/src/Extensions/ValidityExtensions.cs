/*
 * Converts the native tobii_validity_t to the domain Validity and tests either type for validity;
 * only TOBII_VALIDITY_VALID counts as valid, and every other native value maps to Invalid.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.StreamEngine;

namespace Tobii.Tech.NETCommon.TrackingDevice.Extensions
{
	public static class ValidityExtensions
	{
		public static Validity ToValidity(this tobii_validity_t validity)
		{
			return validity == tobii_validity_t.TOBII_VALIDITY_VALID ? Validity.Valid : Validity.Invalid;
		}

		public static bool IsValid(this Validity validity)
		{
			return validity == Validity.Valid;
		}

		public static bool IsValid(this tobii_validity_t validity)
		{
			return validity == tobii_validity_t.TOBII_VALIDITY_VALID;
		}
	}
}
