/*
 * Lists the nine header layouts. Each name spells the order in which ScrambleStringBuilder writes
 * the field lengths, with Secret meaning the shared seed. Each number is written as the header's
 * first character, so renumbering changes the output.
 */
namespace Tobii.Voucher.Client.Scramble
{
	public enum VoucherHeaderAlgorithmV2
	{
		ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform_Secret = 1,
		ManufacturerServiceTag_PlatformSubPlatform_Secret_ETSerialNumber = 2,
		ETSerialNumber_ManufacturerServiceTag_Secret_PlatformSubPlatform = 3,
		ETSerialNumber_PlatformSubPlatform_ManufacturerServiceTag_Secret = 4,
		Secret_ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform = 5,
		Secret_ETSerialNumber_ManufacturerServiceTag_PlatformSubPlatform = 6,
		PlatformSubPlatform_ManufacturerServiceTag_ETSerialNumber_Secret = 7,
		PlatformSubPlatform_ETSerialNumber_Secret_ManufacturerServiceTag = 8,
		ManufacturerServiceTag_Secret_ETSerialNumber_PlatformSubPlatform = 9
	}
}
