/*
 * Packet interleaving modes; each number is written as the packet's first character.
 */
namespace Tobii.Voucher.Client.Scramble
{
    public enum VoucherPackageAlgorithm
    {
        StraightForward = 1,
        Reverse = 2,
        StraightReverse = 3,
        ReverseStraight = 4
    }
}
