/*
 * Contract for turning a VoucherRequest and a shared seed into one scrambled string.
 */
namespace Tobii.Voucher.Client.Scramble
{
    public interface IScrambleStringBuilder
    {
        string GetScrambledString(VoucherRequest voucherRequest, string sharedSeed);
    }
}
